using System.Runtime.Serialization;

namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// Web服务错误
    /// </summary>
    [DataContract]
    public class Error
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        [DataMember(Name = "msg")]
        public string Message { get; set; }

        /// <summary>
        /// 错误代码
        /// </summary>
        [DataMember(Name = "code")]
        public string Code { get; set; }
    }
}
