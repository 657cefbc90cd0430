/*
 * Downloads an HTML page and exposes the text of its paragraphs as ExpertContent for binding.
 * Refresh starts the request. The callback runs on the UI thread, cuts out the paragraph span,
 * strips the tags and sets ExpertContent, which raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using Melvevan.WeatherRadar.Utils;

namespace Melvevan.WeatherRadar.ViewModels
{
    public class ExpertViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ExpertViewModel()
        {
        }

        /// <summary>
        /// 专家解读内容
        /// </summary>
        public string ExpertContent
        {
            get { return m_ExpertContent; }
            set
            {
                m_ExpertContent = value;
                OnPropertyChanged("ExpertContent");
            }
        }

        /// <summary>
        /// 刷新专家解读内容
        /// </summary>
        public void Refresh()
        {
            // Swallows failures from creating the request, including the exception HttpHelper
            // throws after showing its no-network message box.
            try
            {
                HttpHelper request = HttpHelper.CreateHttpRequest(m_HtmlUrl, HttpMethod.GET);
                request.BeginRequest((object sender, ResponseReceivedEventArgs args) =>
                {
                    if (args.Error == null)
                    {
                        // Takes everything from the first "<p>" up to the last "</p>". Example:
                        // "<p>A</p>\r\n<p>B</p>" gives "A\r\n\r\nB" once the tags are removed and
                        // the line breaks doubled. If there is no "<p>", or the last "</p>" comes
                        // before it, ExpertContent is left unchanged.
                        int indexBegin = args.Result.IndexOf("<p>");
                        int indexEnd = args.Result.LastIndexOf("</p>");
                        if (indexBegin < 0 || indexEnd < indexBegin)
                        {
                            return;
                        }
                        string ext = args.Result.Substring(indexBegin, indexEnd - indexBegin);
                        ext = ext.Replace("<p>", "");
                        ext = ext.Replace("</p>", "");
                        ext = ext.Replace("\r\n", "\r\n\r\n");
                        ExpertContent = ext;
                    }
                });
            }
            catch
            { }
        }

        /// <summary>
        /// 属性改变
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性改变触发
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region 私有变量
        private string m_ExpertContent;
        private string m_HtmlUrl = "http://www.weather.com.cn/index/radar/top.htm";
        #endregion
    }
}
