using System;
using System.Collections.Generic;
using ImageTools.IO.Gif;
using System.IO;
using System.Windows;

namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// Http网络请求帮助类 - 基类
    /// </summary>
    public abstract class HttpHelper
    {
        /// <summary>
        /// 开始网络请求
        /// </summary>
        /// <param name="receivedHandler"></param>
        public abstract void BeginRequest(ResponseReceivedHandler receivedHandler);

        /// <summary>
        /// 创建Http get 请求
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static HttpHelper CreateHttpRequest(string address)
        {
            // All the CreateHttpRequest overloads end in the five-argument version, which runs the
            // connectivity check.
            return CreateHttpRequest(address, HttpMethod.GET, null);
        }

        /// <summary>
        /// 创建Http Image
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static HttpHelper CreateHttpImageRequest(string address)
        {
            // Image requests are built directly and skip the connectivity check and message box.
            return new HttpGetImageRequest(address);
        }

        /// <summary>
        /// 创建Http 请求
        /// </summary>
        /// <param name="address">请求地址</param>
        /// <param name="method">方程(GET, POST)</param>
        /// <returns></returns>
        public static HttpHelper CreateHttpRequest(string address, HttpMethod method)
        {
            return CreateHttpRequest(address, method, null);
        }

        /// <summary>
        /// 创建Http 请求
        /// </summary>
        /// <param name="address">请求地址</param>
        /// <param name="method">方程(GET, POST)</param>
        /// <param name="headers">响应文件头信息</param>
        /// <returns></returns>
        public static HttpHelper CreateHttpRequest(string address, HttpMethod method, IDictionary<string, string> headers)
        {
            return CreateHttpRequest(address, method, headers, null);
        }

        /// <summary>
        /// 创建Http 请求
        /// </summary>
        /// <param name="address">请求地址</param>
        /// <param name="method">方程(GET, POST)</param>
        /// <param name="headers">响应文件头信息</param>
        /// <param name="parameters">请求的参数</param>
        /// <returns></returns>
        public static HttpHelper CreateHttpRequest(string address, HttpMethod method,
            IDictionary<string, string> headers, IDictionary<string, object> parameters)
        {
            return CreateHttpRequest(address, method, headers, parameters, null);
        }

        /// <summary>
        /// 创建http 请求
        /// </summary>
        /// <param name="address"></param>
        /// <param name="method"></param>
        /// <param name="headers"></param>
        /// <param name="parameters"></param>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public static HttpHelper CreateHttpRequest(string address, HttpMethod method,
            IDictionary<string, string> headers, IDictionary<string, object> parameters, Stream fileStream)
        {
            if (!NetworkHelper.IsConnected)
            {
                // Without a connection the user is told, then a plain exception is thrown so that
                // no request object is returned; callers must catch it.
                MessageBox.Show("无可用网络连接，请检查后重试",
                    "天气雷达", MessageBoxButton.OK);
                throw new Exception();//只为结束程序
            }

            switch (method)
            {
                case HttpMethod.GET:
                    return new HttpGetRequest(address, headers, parameters);
                case HttpMethod.POST:
                    // HttpPostFormRequest derives from HttpPostRequest, so POSTFORM is also sent
                    // with the verb POST.
                    return new HttpPostRequest(address, headers, parameters);
                case HttpMethod.POSTFORM:
                    return new HttpPostFormRequest(address, headers, parameters, fileStream);
                case HttpMethod.DELETE:
                    return new HttpDeleteRequest(address, headers, parameters);
                default:
                    // Any other method value falls back to GET.
                    return new HttpGetRequest(address, headers, parameters);
            }
        }
    }
}
