/*
 * Sends the parameters, and optionally one file stream, as a multipart/form-data POST.
 * BeginRequestStart sets the content type with this instance's boundary and asks for the request
 * stream. RequestReady then writes the parts, closes the body and only afterwards starts the
 * response, which the inherited ResponseReady handles.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// Http post form 请求构造
    /// </summary>
    public class HttpPostFormRequest : HttpPostRequest
    {
        private IDictionary<string, object> postData;
        /// <summary>
        /// Each instance gets its own boundary, built from the current tick count in hex, so
        /// requests created in different ticks get different boundaries.
        /// </summary>
        private string boundary = CreateFormDataBoundary();
        private Stream m_FileStream;

        /// <summary>
        /// Http post form 请求构造
        /// </summary>
        public HttpPostFormRequest(string address,
            IDictionary<string, string> headers,
            IDictionary<string, object> parameters,
            Stream fileStream)
            : base(address, headers, parameters)
        {
            postData = parameters;
            this.m_FileStream = fileStream;
        }

        /// <summary>
        /// 开始网络请求
        /// </summary>
        /// <param name="request">Web请求</param>
        protected override void BeginRequestStart(HttpWebRequest request)
        {
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.BeginGetRequestStream(new AsyncCallback(RequestReady), request);
        }

        /// <summary>
        /// 请求处理
        /// </summary>
        /// <param name="asyncResult"></param>
        protected override void RequestReady(IAsyncResult asyncResult)
        {
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            using (Stream stream = request.EndGetRequestStream(asyncResult))
            {
                postData.WriteMultipartFormData(stream, boundary);
                // The file part is written after the plain fields, labelled image/jpeg under the
                // field name "image".
                if (m_FileStream != null)//如果图片不为空,Form提交
                {
                    m_FileStream.WriteMultipartFormData(stream, boundary, "image/jpeg", "image");
                }

                // The closing delimiter is the boundary with "--" on both sides, followed by CRLF.
                // The stream is disposed before BeginGetResponse is called.
                byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                stream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                stream.Flush();
            }
            request.BeginGetResponse(new AsyncCallback(ResponseReady), request);
        }

        private static string CreateFormDataBoundary()
        {
            return "---------------------------" + DateTime.Now.Ticks.ToString("x");
        }
    }
}
