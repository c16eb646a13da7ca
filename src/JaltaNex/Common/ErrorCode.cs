namespace JaltaNex.Common
{
    /// <summary>
    /// 接口错误码（head.code）
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// 参数错误：缺少参数或格式错误
        /// </summary>
        public const int ParamError = 201;
    }
}
