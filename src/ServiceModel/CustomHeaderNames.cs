namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    /// <summary>
    /// 描述自定义报文头名称空间。
    /// </summary>
    internal static class CustomHeaderNames
    {
        /// <summary>
        /// 指定基于GT规范的WCF通信协议的名称空间。
        /// </summary>
        public const string HeaderNamespace = "http://www.GT.example/";
    }
}
