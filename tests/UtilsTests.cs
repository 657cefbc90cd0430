/*
 * Checks the app's library pieces one at a time, mostly against a TestServer acting as proxy.
 * Network tests build a request, hand it to Send, which pumps the UI queue until the callback
 * arrives, and then inspect the raw requests the server recorded in order. Tests that need no
 * network call the helpers directly. The offline cases switch the network off through
 * Phone.Offline and read the message box text from the captured output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Melvevan.WeatherRadar.Controls;
using Melvevan.WeatherRadar.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace Melvevan.WeatherRadar.Tests
{
    /// <summary>
    /// 应用的库：HTTP 帮助类、ImageNT、Extensions、NetworkHelper，各由自己的调用者使用
    /// </summary>
    public class UtilsTests
    {
        /// <summary>
        /// 发出请求，运行 UI 队列直至回调，并确认回调在 UI 线程上
        /// </summary>
        private static ResponseReceivedEventArgs Send(HttpHelper request)
        {
            ResponseReceivedEventArgs received = null;
            // The test thread pumps the dispatcher, so recording its id lets the callback prove it
            // ran on the UI thread.
            int uiThread = Environment.CurrentManagedThreadId;
            request.BeginRequest((sender, e) =>
            {
                Assert.Equal(uiThread, Environment.CurrentManagedThreadId);
                received = e;
            });
            // RunUntil fails the test if no callback arrives within its limit.
            Phone.RunUntil(() => received != null);
            return received;
        }

        [Fact]
        public void Requests_SendTheirMethodParametersAndBody_AndCallBackWithTheBody()
        {
            using (TestServer server = new TestServer())
            {
                server.Put("/items", "好");
                // The expected query shows the encoding: text becomes UTF-8 percent-encoding with
                // spaces as +, and a ulong array becomes a bracketed comma list such as [7,8]; an
                // empty array gives [].
                Dictionary<string, object> parameters = new Dictionary<string, object> { { "q", "雷 达" }, { "ids", new ulong[] { 7, 8 } } };
                Dictionary<string, string> headers = new Dictionary<string, string> { { "X-Token", "t1" } };
                Assert.Equal("好", Send(HttpHelper.CreateHttpRequest("http://api.test/items", HttpMethod.GET, headers, parameters)).Result);
                Send(HttpHelper.CreateHttpRequest("http://api.test/items", HttpMethod.DELETE, null, parameters));
                // POST carries the same parameters as a urlencoded body instead of a query.
                Send(HttpHelper.CreateHttpRequest("http://api.test/items", HttpMethod.POST, null, parameters));
                // POSTFORM writes the fields and the stream as multipart/form-data, and the stream
                // part is typed image/jpeg.
                Send(HttpHelper.CreateHttpRequest("http://api.test/items", HttpMethod.POSTFORM, null,
                    new Dictionary<string, object> { { "city", "北京" } }, new MemoryStream(new byte[] { 0xFF, 0xD8 })));
                Send(HttpHelper.CreateHttpRequest("http://api.test/items", HttpMethod.GET, null, new Dictionary<string, object> { { "ids", new ulong[0] } }));

                // Each Send waits for its callback before the next one starts, so the indexes
                // below follow the sending order.
                string[] requests = server.Requests.ToArray();
                string query = "q=%E9%9B%B7+%E8%BE%BE&ids=[7,8]";
                // The trailing space ends the request target, which proves nothing follows the
                // query.
                Assert.StartsWith("GET http://api.test/items?" + query + " ", requests[0]);
                Assert.Contains("X-Token: t1\r\n", requests[0]);
                Assert.StartsWith("DELETE http://api.test/items?" + query + " ", requests[1]);
                Assert.StartsWith("POST http://api.test/items ", requests[2]);
                Assert.Contains("Content-Type: application/x-www-form-urlencoded\r\n", requests[2]);
                // The body follows the blank line that ends the head, as Serve records it.
                Assert.EndsWith("\r\n\r\n" + query, requests[2]);
                // The boundary is read from the Content-Type header, so the body can be matched
                // whatever boundary the helper chose.
                string boundary = requests[3].Split("multipart/form-data; boundary=")[1].Split("\r\n")[0];
                // Each field part opens with the boundary, a Content-Disposition naming the field,
                // a blank line and the value, and the next boundary follows.
                Assert.Contains("\r\n\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"city\"\r\n\r\n北京\r\n--" + boundary, requests[3]);
                Assert.Contains("Content-Type: image/jpeg\r\n\r\n", requests[3]);
                // The multipart body ends with the boundary plus two dashes.
                Assert.EndsWith("\r\n--" + boundary + "--\r\n", requests[3]);
                Assert.StartsWith("GET http://api.test/items?ids=[] ", requests[4]);
            }
        }

        [Fact]
        public void Errors_GiveTheJsonError_OrElseTheRawText_OrElseTheExceptionWhenNoResponseCame()
        {
            using (TestServer server = new TestServer())
            {
                server.Put("/json", "{\"msg\":\"令牌无效\",\"code\":\"401\"}", 401);
                server.Put("/text", "服务器忙", 503);
                // A JSON error body gives its msg and code, while a plain body becomes the message
                // unchanged.
                Error error = Send(HttpHelper.CreateHttpRequest("http://api.test/json")).Error;
                Assert.Equal(("令牌无效", "401"), (error.Message, error.Code));
                Assert.Equal("服务器忙", Send(HttpHelper.CreateHttpRequest("http://api.test/text")).Error.Message);
            }
            // 服务器已关闭：连接被拒绝，没有响应
            Assert.StartsWith("System.Net.WebException", Send(HttpHelper.CreateHttpRequest("http://api.test/text")).Error.Message);
        }

        [Fact]
        public void Requests_WithoutAConnection_ShowTheMessageAndThrow()
        {
            // While offline, creating the request itself throws, and the message box text appears
            // in the captured output.
            string output = Phone.Offline(() => Assert.Throws<Exception>(() => HttpHelper.CreateHttpRequest("http://api.test/items")));
            Assert.Contains("无可用网络连接，请检查后重试", output);
        }

        [Fact]
        public void ImageRequest_SendsTheReferer_AndDecodesThePicture()
        {
            using (TestServer server = new TestServer())
            {
                server.Put("/radar.gif", Phone.Gif);
                server.Put("/page.htm", "<html></html>");
                BitmapImage image = ((ResponseReceivedImageEventArgs)Send(HttpHelper.CreateHttpImageRequest("http://pics.test/radar.gif"))).BitmapImage;
                Assert.Equal((4, 3), (image.PixelWidth, image.PixelHeight));
                Assert.Contains("Referer: http://pics.test\r\n", server.Requests.First());
                // A body that does not decode as a picture gives the initialization error message
                // instead of an image.
                Assert.Equal("图片初始化中发生错误。", Send(HttpHelper.CreateHttpImageRequest("http://pics.test/page.htm")).Error.Message);
            }
        }

        [Fact]
        public void ImageNT_ShowsItsDownloadedPicture_WithProgressOnlyWhileLoading()
        {
            using (TestServer server = new TestServer())
            {
                server.Put("/radar.gif", Phone.Gif);
                ImageNT control = new ImageNT { IsShowProgressBar = true, ImageStretch = Stretch.Fill };
                bool downloaded = false;
                control.ImageDownloaded += (sender, e) => downloaded = true;
                PerformanceProgressBar progress = control.Find<Grid>("LayoutRoot").Children.OfType<PerformanceProgressBar>().Single();
                control.ImageSrc = "http://pics.test/radar.gif";
                // Setting ImageSrc starts the download and makes the bar indeterminate at once.
                // The bar stops once ImageDownloaded has fired.
                Assert.True(progress.IsIndeterminate);
                Phone.RunUntil(() => downloaded);
                Assert.False(progress.IsIndeterminate);
                Image target = control.Find<Image>("imgTarget");
                // The bitmap's pixel width and the Image's laid-out height match the 4×3 GIF.
                Assert.Equal((4, 3), (((BitmapImage)target.Source).PixelWidth, target.ActualHeight));
                Assert.Equal(Stretch.Fill, target.Stretch);
            }
        }

        [Fact]
        public void ApplicationBarHelpers_AddButtonAndMenuItemToThePagesBar()
        {
            PhoneApplicationPage page = new PhoneApplicationPage { ApplicationBar = new ApplicationBar() };
            ApplicationBar bar = (ApplicationBar)page.ApplicationBar;
            int clicks = 0;
            ApplicationBarIconButton button = page.CreateApplicationBarIconButton("刷新", "/Images/appbar.refresh.rest.png", (sender, e) => clicks++);
            // The menu-item helper takes the bar explicitly, while the button helper finds it
            // through the page.
            ApplicationBarMenuItem item = page.CreateApplicationBarMenuItem(bar, "关于", (sender, e) => clicks++);
            button.RaiseClick();
            item.RaiseClick();
            // Each helper adds exactly one entry to the bar, and each handler runs once on its
            // click, giving 2 clicks.
            Assert.Equal(new object[] { button }, bar.Buttons.Cast<object>());
            Assert.Equal(new object[] { item }, bar.MenuItems.Cast<object>());
            Assert.Equal(("刷新", "/Images/appbar.refresh.rest.png", "关于", 2), (button.Text, button.IconUri.OriginalString, item.Text, clicks));
        }

        [Fact]
        public void ClearNavigationHisotry_EmptiesTheFramesBackStack()
        {
            using (TestServer server = new TestServer())
            {
                server.Put(Phone.RadarPath(Phone.NewestSlot()), Phone.Gif);
                Phone.Start();
                PhoneApplicationFrame frame = ((App)Application.Current).RootFrame;
                Phone.Navigate(frame);
                // Start navigates once and each Navigate once more, making three pages, so two
                // entries sit on the back stack before clearing.
                NavigationService navigation = Phone.Navigate(frame).NavigationService;
                Assert.Equal(2, new List<JournalEntry>(navigation.BackStack).Count);
                navigation.ClearNavigationHisotry();
                Assert.Empty(navigation.BackStack);
            }
        }

        [Fact]
        public void ChineseDayNames_MapBothWays_AndRejectWhatTheyDoNotKnow()
        {
            Assert.Equal("星期一", DayOfWeek.Monday.GetChineseDayName());
            // Every DayOfWeek value maps to a name and back to itself.
            foreach (DayOfWeek day in Enum.GetValues<DayOfWeek>())
            {
                Assert.Equal(day, day.GetChineseDayName().GetDayOfWeekValue());
            }
            Assert.Throws<ArgumentException>(() => "礼拜天".GetDayOfWeekValue());
            // An unknown name and a value past the enum's 0 to 6 range are both rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => ((DayOfWeek)7).GetChineseDayName());
        }

        [Fact]
        public void WriteMultipartFormData_WritesFieldsThenFile_AndChecksItsArguments()
        {
            Dictionary<string, object> fields = new Dictionary<string, object> { { "city", "北京" } };
            MemoryStream output = new MemoryStream();
            fields.WriteMultipartFormData(output, "b");
            new MemoryStream(new byte[] { 1, 2 }).WriteMultipartFormData(output, "b", "image/jpeg", "image");
            // Each write emits only its own parts, so the output ends with CRLF after the file
            // bytes and has no closing boundary. The POSTFORM request above does end with one.
            Assert.Matches("^--b\r\nContent-Disposition: form-data; name=\"city\"\r\n\r\n北京\r\n"
                + "--b\r\nContent-Disposition: form-data; name=\"image\"; filename=\"[0-9a-f]+\\.jpg\"\r\nContent-Type: image/jpeg\r\n\r\n\u0001\u0002\r\n$",
                Encoding.UTF8.GetString(output.ToArray()));
            // A null output, an empty boundary, an empty content type and an empty stream each
            // throw.
            Assert.Throws<ArgumentNullException>(() => fields.WriteMultipartFormData(null, "b"));
            Assert.Throws<ArgumentException>(() => fields.WriteMultipartFormData(output, ""));
            Assert.Throws<ArgumentException>(() => new MemoryStream(new byte[] { 1 }).WriteMultipartFormData(output, "b", "", "image"));
            Assert.Throws<ArgumentException>(() => new MemoryStream().WriteMultipartFormData(output, "b", "image/jpeg", "image"));
        }

        [Fact]
        public void NetworkHelper_FollowsTheDevicesConnection()
        {
            // With PHONE_NETWORK unset the device counts as connected, and IsZuneConnected is
            // false until the variable is set to Ethernet.
            Assert.True(NetworkHelper.IsConnected);
            Assert.False(NetworkHelper.IsZuneConnected);
            Phone.Offline(() => Assert.False(NetworkHelper.IsConnected));
            Environment.SetEnvironmentVariable("PHONE_NETWORK", "Ethernet");
            try
            {
                Assert.True(NetworkHelper.IsZuneConnected);
            }
            finally
            {
                // The variable is cleared in finally, so later tests see the default connection
                // again.
                Environment.SetEnvironmentVariable("PHONE_NETWORK", null);
            }
        }
    }
}
