/*
 * Behaves exactly like HttpGetRequest with the same address, headers and parameters, and differs
 * only in reporting HttpMethod.DELETE.
 */
using System.Collections.Generic;

namespace Melvevan.WeatherRadar.Utils
{
    public class HttpDeleteRequest : HttpGetRequest
    {
        /// <summary>
        /// 设置为HttpMethod.DELETE
        /// </summary>
        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.DELETE; }
        }

        public HttpDeleteRequest(string address,
            IDictionary<string, string> headers,
            IDictionary<string, object> parameters)
            : base(address, headers, parameters)
        {
        }
    }
}
