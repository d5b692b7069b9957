namespace CDCD_JasonSerielData
{
    /// <summary>
    /// 一个外部参照
    /// </summary>
    public class RefDrawData
    {
        /// <summary>
        /// 项目内的相对路径
        /// </summary>
        public const int REL_PROECT_PATH = 1;

        /// <summary>
        /// 绝对路径
        /// </summary>
        public const int ABS_PROECT_PATH = 2;

        /// <summary>
        /// 图纸中保存的参照路径
        /// </summary>
        public string refUrl { get; set; }

        /// <summary>
        /// 参照文件名
        /// </summary>
        public string refFileName { get; set; }

        /// <summary>
        /// 参照状态
        /// </summary>
        public string refStatus { get; set; }

        /// <summary>
        /// 是否为覆盖参照
        /// </summary>
        public bool overlay { get; set; }

        /// <summary>
        /// 路径类型，未分类时为0
        /// </summary>
        public int pathType { get; set; }

        /// <summary>
        /// 参照图纸ID
        /// </summary>
        public string refDwgFileId { get; set; }

        /// <summary>
        /// 是否已取得参照图纸ID
        /// </summary>
        public bool isGetFileId { get; set; }
    }
}
