namespace CDCD_JasonSerielData
{
    /// <summary>
    /// 服务端返回的图纸ID和文件名
    /// </summary>
    public class FileIDandName
    {
        /// <summary>
        /// 图纸ID
        /// </summary>
        public string dwgFileId { get; set; }

        /// <summary>
        /// 图纸文件名
        /// </summary>
        public string dwgFileName { get; set; }
    }
}
