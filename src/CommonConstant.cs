namespace CDCS_Static
{
    /// <summary>
    /// 共通常量
    /// </summary>
    public static class CommonConstant
    {
        /// <summary>
        /// 工作区下的本地图纸文件夹
        /// </summary>
        public const string LOCAL_DWG_FOLD = "LocalDwg";

        /// <summary>
        /// 本地图纸文件夹下的设计区文件夹
        /// </summary>
        public const string WORK_SPACE_AREA_DESIGN = "Design";
    }
}
