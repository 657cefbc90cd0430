/*
 * A GET request with no headers or parameters whose response body is decoded into a BitmapImage.
 * It adds a Referer header before the base request starts. When the response arrives, it decodes
 * the stream on the UI dispatcher and raises the base class's response event with either an image
 * result or an error result.
 */
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// 没有任何header、parameter含义的http get请求的实现类
    /// </summary>
    public class HttpGetImageRequest : HttpGetRequest
    {
        /// <param name="address">请求地址(绝对地址)</param>
        public HttpGetImageRequest(string address)
            : base(address, null, null)
        {
        }

        protected override void BeginRequestStart(HttpWebRequest request)
        {
            // 目前有一些网站禁止了外部请求获取图片
            // 为了能够获取图片，这里将referer默认设为图片网站
            request.Headers["Referer"] = string.Format("{0}://{1}", request.RequestUri.Scheme, request.RequestUri.Host);

            base.BeginRequestStart(request);
        }

        /// <summary>
        /// 将返回的数据流转换为图片
        /// </summary>
        protected override void GetResponseFromStream(HttpWebResponse response)
        {
            // BitmapImage is a UI object, so it is created and filled on the dispatcher thread,
            // and the event is raised on that thread as well.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                BitmapImage bi = null;
                ResponseReceivedEventArgs args;

                try
                {
                    bi = new BitmapImage();
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        bi.SetSource(responseStream);
                    }

                    args = new ResponseReceivedImageEventArgs(bi);
                }
                catch
                {
                    // Any failure while creating or filling the image becomes an error result with
                    // a fixed message, so no exception escapes to the dispatcher.
                    args = new ResponseErrorEventArgs("图片初始化中发生错误。");
                }

                if (m_ResponseReceived != null)
                {
                    m_ResponseReceived(this, args);
                }
            });
        }
    }
}
