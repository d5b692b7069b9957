namespace CDCS_Static
{
    /// <summary>
    /// 提示信息
    /// </summary>
    public static class MessageConstant
    {
        /// <summary>
        /// 参照关系文件读取失败
        /// </summary>
        public const string MESSAGE_I_229 = "无法读取参照关系文件。";

        /// <summary>
        /// 参照关系文件保存失败
        /// </summary>
        public const string MESSAGE_I_230 = "无法保存参照关系文件。";
    }
}
