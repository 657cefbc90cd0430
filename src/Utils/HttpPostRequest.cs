/*
 * Turns the GET request into a POST that carries the same URL-encoded parameter string in the body
 * instead of the query string. The flow is BeginRequestStart, then RequestReady writing the body,
 * then the inherited ResponseReady.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Net;
using System.Windows.Controls;
using System.IO;

namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// Http post 网络请求帮助类
    /// </summary>
    public class HttpPostRequest : HttpGetRequest
    {
        protected override HttpMethod HttpMethod
        {
            get
            {
                return HttpMethod.POST;
            }
        }

        /// <summary>
        /// Http post 请求构造函数
        /// </summary>
        public HttpPostRequest(string address, IDictionary<string, string> headers, IDictionary<string, object> parameters)
            : base(address, headers, parameters)
        { }

        /// <summary>
        /// 创建Url请求参数
        /// </summary>
        /// <param name="requestAddress">请求路径</param>
        /// <returns></returns>
        protected override string CreateUrlParameters(string requestAddress)
        {
            // Parameters stay out of the URL because RequestReady writes them into the body.
            return requestAddress;
        }

        /// <summary>
        /// 开始网络请求
        /// </summary>
        /// <param name="request">Web请求</param>
        protected override void BeginRequestStart(HttpWebRequest request)
        {
            // Declares the body format that matches the key=value&key=value string built by the
            // base constructor.
            request.ContentType = "application/x-www-form-urlencoded";
            request.BeginGetRequestStream(new AsyncCallback(RequestReady), request);
        }

        /// <summary>
        /// 请求处理
        /// </summary>
        /// <param name="asyncResult"></param>
        protected virtual void RequestReady(IAsyncResult asyncResult)
        {
            // Virtual so the multipart subclass can write a different body. The writer and stream
            // are closed before BeginGetResponse, because HttpWebRequest needs the request stream
            // closed before it fetches the response.
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            using (Stream stream = request.EndGetRequestStream(asyncResult))
            {
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    sw.Write(this.m_Parameters.ToString());
                    sw.Flush();
                }
            }
            request.BeginGetResponse(new AsyncCallback(ResponseReady), request);
        }
    }
}
