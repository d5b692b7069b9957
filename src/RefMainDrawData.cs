using System.Collections.Generic;

namespace CDCD_JasonSerielData
{
    /// <summary>
    /// 一张图纸及其参照列表
    /// </summary>
    public class RefMainDrawData
    {
        /// <summary>
        /// 图纸ID
        /// </summary>
        public string dwgFileId { get; set; }

        /// <summary>
        /// 图纸MD5
        /// </summary>
        public string md5 { get; set; }

        /// <summary>
        /// 参照列表
        /// </summary>
        public List<RefDrawData> refList { get; set; }
    }
}
