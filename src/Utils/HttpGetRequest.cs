/*
 * Sends an HTTP request whose parameters are encoded into the query string, and hands the response
 * text to a single callback on the UI thread. The constructor pre-encodes the parameters into
 * m_Parameters. BeginRequest builds the URL through CreateUrlParameters, creates the
 * HttpWebRequest, copies the headers and calls BeginRequestStart, which derived requests override
 * so they can write a body first. ResponseReady finishes the call on a background thread, and both
 * results and errors reach the handler through CallbackResponseReceived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Net;
using System.Windows.Controls;
using System.IO;

namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// Http get 网络请求帮助类
    /// </summary>
    public class HttpGetRequest : HttpHelper
    {
        protected string m_RequestAddress;
        private IDictionary<string, string> m_Headers;
        protected ResponseReceivedHandler m_ResponseReceived;
        /// <summary>
        /// Pre-encoded parameter string shared with derived classes. POST writes it as the body
        /// instead of the query.
        /// </summary>
        protected StringBuilder m_Parameters = new StringBuilder();
        protected virtual HttpMethod HttpMethod
        {
            get
            {
                return HttpMethod.GET;
            }
        }

        /// <summary>
        /// Http GET 请求构造函数
        /// </summary>
        public HttpGetRequest(string address, IDictionary<string, string> headers, IDictionary<string, object> parameters)
        {
            if (parameters != null)
            {
                // Each pair becomes key=value with both sides URL-encoded, and pairs are joined by
                // '&'. A null value for an ordinary key throws here, in the constructor.
                foreach (KeyValuePair<string, object> kvp in parameters)
                {
                    if (m_Parameters.Length != 0)
                    {
                        m_Parameters.Append("&");
                    }
                    // The key "ids" is special: its value must be a ulong[], and it is written
                    // unencoded as a bracketed list. Example: {"city":"bj","ids":[5,7]} gives
                    // "city=bj&ids=[5,7]", and an empty array gives "ids=[]".
                    if (kvp.Key != "ids")
                    {
                        this.m_Parameters.Append(string.Format("{0}={1}", HttpUtility.UrlEncode(kvp.Key), HttpUtility.UrlEncode(kvp.Value.ToString())));
                    }
                    else
                    {
                        this.m_Parameters.Append(HttpUtility.UrlEncode(kvp.Key));
                        this.m_Parameters.Append("=[");
                        ulong[] ids = kvp.Value as ulong[];
                        foreach (ulong id in ids)
                        {
                            this.m_Parameters.Append(id);
                            this.m_Parameters.Append(",");
                        }
                        // Drops the trailing comma left by the loop. It is skipped for an empty
                        // array so that the "=[" is not cut.
                        if (ids.Length != 0)
                        {
                            this.m_Parameters.Remove(m_Parameters.Length - 1, 1);
                        }
                        this.m_Parameters.Append("]");
                    }
                }
            }
            this.m_RequestAddress = address;
            this.m_Headers = headers;
        }

        /// <summary>
        /// 开始网络请求
        /// </summary>
        /// <param name="receivedHandler"></param>
        public override void BeginRequest(ResponseReceivedHandler receivedHandler)
        {
            // Stored before anything can fail, so the catch below can report through the same
            // handler.
            this.m_ResponseReceived = receivedHandler;
            // Synchronous failures, such as a malformed address, become a ResponseErrorEventArgs
            // holding the exception text instead of being thrown to the caller.
            try
            {
                string requestAddress = this.m_RequestAddress;//请求地址
                requestAddress = CreateUrlParameters(requestAddress);
                HttpWebRequest therequest = WebRequest.Create(requestAddress) as HttpWebRequest;
                // The verb is the HttpMethod enum name, so a derived class changes it only by
                // overriding that property.
                therequest.Method = HttpMethod.ToString();
                if (m_Headers != null)
                {
                    foreach (KeyValuePair<string, string> header in m_Headers)
                    {
                        therequest.Headers[header.Key] = header.Value;
                    }
                }
                BeginRequestStart(therequest);
            }
            catch (Exception e) { CallbackResponseReceived(new ResponseErrorEventArgs(e.ToString())); }
        }

        /// <summary>
        /// 创建Url请求参数
        /// </summary>
        /// <param name="requestAddress">请求路径</param>
        /// <returns></returns>
        protected virtual string CreateUrlParameters(string requestAddress)
        {
            // Builds from m_RequestAddress, not from the argument. With parameters "k=1" an
            // address A becomes "A?k=1"; with no parameters the address is returned unchanged.
            if (m_Parameters.Length != 0)
            {
                requestAddress = this.m_RequestAddress + "?" + this.m_Parameters.ToString();//请求地址
            }
            return requestAddress;
        }

        /// <summary>
        /// 开始网络请求
        /// </summary>
        /// <param name="request">Web请求</param>
        protected virtual void BeginRequestStart(HttpWebRequest request)
        {
            request.BeginGetResponse(new AsyncCallback(ResponseReady), request);
        }

        /// <summary>
        /// 网络请求响应处理
        /// </summary>
        /// <param name="asyncResult"></param>
        protected void ResponseReady(IAsyncResult asyncResult)
        {
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            HttpWebResponse response = null;
            try
            {
                response = request.EndGetResponse(asyncResult) as HttpWebResponse;
                GetResponseFromStream(response);
            }
            catch (WebException e)
            {
                // An HTTP error status that still carries a response reports that body as the
                // error text. Failures with no response report the exception text.
                if (e.Response != null)
                {
                    string result = GetStringFromStream(e.Response);
                    CallbackResponseReceived(new ResponseErrorEventArgs(result));
                }
                else
                {
                    CallbackResponseReceived(new ResponseErrorEventArgs(e.ToString()));
                }
            }
            catch (Exception e)
            {
                CallbackResponseReceived(new ResponseErrorEventArgs(e.ToString()));
            }
        }

        /// <summary>
        /// 从Web响应流获取数据
        /// </summary>
        /// <param name="response"></param>
        protected virtual void GetResponseFromStream(HttpWebResponse response)
        {
            // Reads the whole body as text. The method is virtual so a derived request can
            // interpret the stream differently.
            string result = GetStringFromStream(response);
            CallbackResponseReceived(new ResponseReceivedEventArgs(result));
        }

        /// <summary>
        /// Posts the handler call to the UI dispatcher so that callbacks may touch controls. With
        /// no handler, the result is dropped.
        /// </summary>
        private void CallbackResponseReceived(ResponseReceivedEventArgs e)
        {
            if (m_ResponseReceived != null)
            {
                // Get on the UI thread
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    m_ResponseReceived(this, e);
                });
            }
        }

        /// <summary>
        /// Reads the entire body with StreamReader's default decoding and disposes both the reader
        /// and the stream.
        /// </summary>
        private static string GetStringFromStream(WebResponse response)
        {
            String result = string.Empty;
            using (Stream stream = response.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }
            return result;
        }
    }
}
