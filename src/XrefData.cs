namespace CDCS_Util
{
    /// <summary>
    /// CAD图纸中的一个外部参照
    /// </summary>
    public class XrefData
    {
        /// <summary>
        /// 图纸中保存的参照路径
        /// </summary>
        public string xrefPathName { get; set; }

        /// <summary>
        /// 参照状态
        /// </summary>
        public string xrefStatus { get; set; }

        /// <summary>
        /// 是否为覆盖参照
        /// </summary>
        public bool overlay { get; set; }
    }
}
