/*
 * Event arguments for response events: a plain text result, an error result and an image result,
 * all passed through ResponseReceivedHandler.
 */
using System;
using System.Windows.Media.Imaging;

namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// 定义一个响应处理器
    /// </summary>
    public delegate void ResponseReceivedHandler(object sender, ResponseReceivedEventArgs e);


    /// <summary>
    /// 表示接收到Response事件的参数
    /// </summary>
    public class ResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// 表示响应内容
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// 有可能发生的错误对象信息
        /// </summary>
        public Error Error { get; protected set; }

        public ResponseReceivedEventArgs(string result)
        {
            Result = result;
        }
    }

    /// <summary>
    /// 表示接收到Response事件并且是错误的参数
    /// </summary>
    public class ResponseErrorEventArgs : ResponseReceivedEventArgs
    {
        /// <summary>
        /// For errors, Result is always empty. The text is parsed as a JSON Error, and if parsing
        /// throws, the raw text is kept as the Error's Message instead.
        /// </summary>
        public ResponseErrorEventArgs(string result)
            : base("")
        {
            try
            {
                Error = JsonSerializerHelper.Deserialize<Error>(result);
            }
            catch
            {
                Error = new Error { Message = result };
            }
        }
    }

    /// <summary>
    /// 表示接收到Response事件并且下载的是图片的参数
    /// </summary>
    public class ResponseReceivedImageEventArgs : ResponseReceivedEventArgs
    {
        public BitmapImage BitmapImage { get; private set; }

        /// <summary>
        /// Result is the fixed text "BitmapImage", so image results never have an empty Result; the
        /// image itself is in the BitmapImage property.
        /// </summary>
        public ResponseReceivedImageEventArgs(BitmapImage bi)
            : base("BitmapImage")
        {
            BitmapImage = bi;
        }
    }
}
