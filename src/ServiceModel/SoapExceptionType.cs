namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    /// <summary>
    /// 描述Soap报文异常类型。
    /// </summary>
    public enum SoapExceptionType
    {
        /// <summary>
        /// 系统级别
        /// </summary>
        Application = 1,
        /// <summary>
        /// 未认证
        /// </summary>
        UnAuthenticated = 2,
        /// <summary>
        /// 未授权
        /// </summary>
        UnAuthorized = 3,
        /// <summary>
        /// 数据库级别
        /// </summary>
        DataAccess = 4,
        /// <summary>
        /// 时间超时级别
        /// </summary>
        TimeOut = 5
    }
}
