using CDCS_Model;

namespace CDCS_Static
{
    /// <summary>
    /// 应用程序变量，由宿主程序设置
    /// </summary>
    public static class ApplicationVariable
    {
        /// <summary>
        /// 工作区文件夹
        /// </summary>
        public static string workSpace;

        /// <summary>
        /// 登录后取得的令牌
        /// </summary>
        public static TokenInfo tokenInfo;

        /// <summary>
        /// 文档服务器地址
        /// </summary>
        public static string serverUrl;
    }
}
