/*
 * Static helpers for phone pages and for HTTP request bodies. One group adds application bar
 * buttons and menu items, counts and empties the navigation back stack, runs an action per item,
 * and maps between DayOfWeek and Chinese weekday names in both directions. The other group writes
 * multipart/form-data parts into a request stream. The dictionary overload writes one text part
 * per entry, and the stream overload writes one file part. Each part starts with the boundary and
 * ends with CRLF. Neither method writes the closing boundary, so the caller adds it after all
 * parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Melvevan.WeatherRadar.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Placeholders: {0} boundary, {1} field name, {2} field value; the trailing CRLF ends the
        /// part.
        /// </summary>
        public const string FormDataTemplate = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n";
        /// <summary>
        /// Placeholders: {0} boundary, {1} field name, {2} file name, {3} content type; the blank
        /// line ends the part headers and the file bytes follow directly.
        /// </summary>
        public const string HeaderTemplate = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n";

        #region One-Liner

        /// <summary>
        /// 快速创建 ApplicationBarIconButton
        /// 并使其和当前的 Page.ApplicationBar.Buttons 关联
        /// </summary>
        /// <param name="page">当前的 Page 页面</param>
        /// <param name="text">按钮显示的文本</param>
        /// <param name="uri">按钮显示的图标</param>
        /// <param name="clickHandler">按钮的点击事件</param>
        public static ApplicationBarIconButton CreateApplicationBarIconButton(this PhoneApplicationPage page, string text, string uri, EventHandler clickHandler)
        {
            // Casts the page's bar to the concrete ApplicationBar, so the page must already have
            // one of that type, then delegates to the overload below.
            return CreateApplicationBarIconButton(page, (ApplicationBar)page.ApplicationBar, text, uri, clickHandler);
        }

        /// <summary>
        /// 快速创建 ApplicationBarIconButton
        /// 并使其和 ApplicationBar.Buttons 关联
        /// </summary>
        /// <param name="page">当前的 Page 页面</param>
        /// <param name="appBar">应用程序条</param>
        /// <param name="text">按钮显示的文本</param>
        /// <param name="uri">按钮显示的图标</param>
        /// <param name="clickHandler">按钮的点击事件</param>
        public static ApplicationBarIconButton CreateApplicationBarIconButton(this PhoneApplicationPage page, ApplicationBar appBar, string text, string uri, EventHandler clickHandler)
        {
            var iconButton = new ApplicationBarIconButton();
            // The icon path is taken as relative to the app package.
            iconButton.IconUri = new Uri(uri, UriKind.Relative);
            iconButton.Text = text;
            iconButton.Click += clickHandler;

            // Adding the button to Buttons is what makes it appear; the returned instance lets the
            // caller change or remove it later.
            appBar.Buttons.Add(iconButton);

            return iconButton;
        }

        /// <summary>
        /// 快速创建 ApplicationBarMenuItem
        /// 并使其和 ApplicationBar.MenuItems 关联
        /// </summary>
        /// <param name="page">当前的 Page 页面</param>
        /// <param name="appBar">应用程序条</param>
        /// <param name="text">按钮显示的文本</param>
        /// <param name="clickHandler">按钮的点击事件</param>
        public static ApplicationBarMenuItem CreateApplicationBarMenuItem(this PhoneApplicationPage page, ApplicationBar appBar, string text, EventHandler clickHandler)
        {
            var item = new ApplicationBarMenuItem();
            item.Text = text;
            item.Click += clickHandler;

            appBar.MenuItems.Add(item);

            return item;
        }

        /// <summary>
        /// 返回序列中的元素数量, 而不需要知道序列的类型
        /// </summary>
        public static int Count(this IEnumerable<JournalEntry> backStack)
        {
            // Walks the whole sequence once, since only enumeration is available.
            int count = 0;
            foreach (JournalEntry entry in backStack)
            {
                count++;
            }
            return count;
        }


        /// <summary>
        /// 填充导航条不显示被remove的条目
        /// </summary>
        public static void ClearNavigationHisotry(this NavigationService navigationService)
        {
            // The count is taken before removing, so the loop runs a fixed number of times, once
            // per back entry, leaving the back stack empty.
            var count = navigationService.BackStack.Count();
            for (int i = 0; i < count; i++)
            {
                navigationService.RemoveBackEntry();
            }
        }

        /// <summary>
        /// 对可多次遍历列表每一项执行指定操作
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            // Items are visited in enumeration order, and the sequence is walked once.
            foreach (var item in collection)
            {
                action.Invoke(item);
            }
        }

        /// <summary>
        /// 返回当前DayOfWeek对象对应的中文名称
        /// </summary>
        /// <param name="dayOfWeek">表示一周中的每一天(一个System.DateTime值)</param>
        /// <returns>返回对应的中文名称</returns>
        public static string GetChineseDayName(this DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return "星期一";
                case DayOfWeek.Tuesday:
                    return "星期二";
                case DayOfWeek.Wednesday:
                    return "星期三";
                case DayOfWeek.Thursday:
                    return "星期四";
                case DayOfWeek.Friday:
                    return "星期五";
                case DayOfWeek.Saturday:
                    return "星期六";
                case DayOfWeek.Sunday:
                    return "星期日";
                // Reached only for values outside the seven named days, such as an integer 7 cast
                // to DayOfWeek.
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// 返回当前表示DayOfWeek的中文字符串对应的具体DayOfWeek枚举值
        /// </summary>
        /// <param name="chineseDayName">表示一周某一天的汉字</param>
        /// <returns>返回DayOfWeek内的值</returns>
        public static DayOfWeek GetDayOfWeekValue(this string chineseDayName)
        {
            // Inverse of GetChineseDayName: only an exact match of one of the seven names
            // succeeds, and any other text, null included, falls to default and throws
            // ArgumentException.
            switch (chineseDayName)
            {
                case "星期一":
                    return DayOfWeek.Monday;
                case "星期二":
                    return DayOfWeek.Tuesday;
                case "星期三":
                    return DayOfWeek.Wednesday;
                case "星期四":
                    return DayOfWeek.Thursday;
                case "星期五":
                    return DayOfWeek.Friday;
                case "星期六":
                    return DayOfWeek.Saturday;
                case "星期日":
                    return DayOfWeek.Sunday;
                default:
                    throw new ArgumentException();
            }
        }
        #endregion

        #region HttpRequest 写Multipart/form-data以及文件流
        /// <summary>
        /// 将Dictionary转换为multipart/form-data，然后写到stream中
        /// </summary>
        public static void WriteMultipartFormData(this IDictionary<string, object> dictionary, Stream stream, string mimeBoundary)
        {
            // A null or empty dictionary writes nothing and returns before the other checks, so
            // stream and boundary are not validated in that case.
            if (dictionary == null || dictionary.Count == 0)
            {
                return;
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (mimeBoundary == null)
            {
                throw new ArgumentNullException("mimeBoundary");
            }
            if (mimeBoundary.Length == 0)
            {
                throw new ArgumentException("MIME boundary may not be empty.", "mimeBoundary");
            }

            string s;
            byte[] bytes;
            foreach (var key in dictionary.Keys)
            {
                // Each entry becomes one text part, and each value is written with ToString, so
                // every value must be non-null. Example: boundary "b", key "k" and value 5 give
                // "--b", the Content-Disposition line naming k, a blank line, then "5".
                s = string.Format(FormDataTemplate, mimeBoundary, key, dictionary[key].ToString());
                bytes = Encoding.UTF8.GetBytes(s);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// 将fileStream中的内容转换为multipart/form-data，写到stream中
        /// </summary>
        public static void WriteMultipartFormData(this Stream fileStream, Stream stream, string mimeBoundary, string mimeType, string formKey)
        {
            // Checks run in parameter order and stop at the first bad argument.
            if (fileStream == null)
            {
                throw new ArgumentNullException("fileStream");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (mimeBoundary == null)
            {
                throw new ArgumentNullException("mimeBoundary");
            }
            if (mimeBoundary.Length == 0)
            {
                throw new ArgumentException("MIME boundary may not be empty.", "mimeBoundary");
            }
            if (mimeType == null)
            {
                throw new ArgumentNullException("mimeType");
            }
            if (mimeType.Length == 0)
            {
                throw new ArgumentException("MIME type may not be empty.", "mimeType");
            }
            if (formKey == null)
            {
                throw new ArgumentNullException("formKey");
            }
            if (formKey.Length == 0)
            {
                throw new ArgumentException("Form key may not be empty.", "formKey");
            }

            // 写入头部信息
            string header = string.Format(HeaderTemplate, mimeBoundary, formKey, DateTime.Now.Ticks.ToString("x") + ".jpg", mimeType);
            // The part's file name is the current tick count in hex plus ".jpg", whatever mimeType
            // says.
            byte[] headerbytes = Encoding.UTF8.GetBytes(header);
            stream.Write(headerbytes, 0, headerbytes.Length);

            // 写入文件内容data
            // 如果文件流已经被读过，则应该重置当前位置
            if (fileStream.Position != 0 && fileStream.CanSeek)
            {
                // Rewinds only when the stream has been read and supports seeking; a non-seekable
                // stream that has already advanced is sent from its current position.
                fileStream.Seek(0, SeekOrigin.Begin);
            }
            // An empty stream throws here, after the part header has already been written to
            // stream.
            if (fileStream.Length == 0 && fileStream.Position == fileStream.Length)
            {
                throw new ArgumentException("Stream contains nothing.", "stream");
            }

            // Copies in 1024-byte chunks until Read returns 0, so the stream length need not be a
            // multiple of the buffer size.
            var buffer = new byte[1024];
            int bytesRead = 0;
            // If bytesRead == 0 then Read has reached the end of the stream and finished reading.
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                stream.Write(buffer, 0, bytesRead);
            }

            // 关闭并释放资源
            fileStream.Close();
            // fileStream is closed and disposed here, so this method takes ownership of it and the
            // caller must not use it afterwards.
            fileStream.Dispose();

            // 写入一个回车符
            var s = "\r\n";
            // The CRLF ends the file part, matching the CRLF that FormDataTemplate puts after a
            // text value, so the next boundary starts on its own line.
            var crlfBytes = Encoding.UTF8.GetBytes(s);
            stream.Write(crlfBytes, 0, crlfBytes.Length);
        }

        #endregion
    }
}
