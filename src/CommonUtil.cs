namespace CDCS_Util
{
    /// <summary>
    /// 共通工具
    /// </summary>
    public static class CommonUtil
    {
        /// <summary>
        /// 对象转字符串，null时为空字符串
        /// </summary>
        public static string objToStr(object obj)
        {
            return obj == null ? "" : obj.ToString();
        }
    }
}
