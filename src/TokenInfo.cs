namespace CDCS_Model
{
    /// <summary>
    /// 登录令牌
    /// </summary>
    public class TokenInfo
    {
        /// <summary>
        /// 访问令牌
        /// </summary>
        public string access_token { get; set; }
    }
}
