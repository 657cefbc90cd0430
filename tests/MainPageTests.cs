/*
 * Drives the whole app end to end. Most tests start a TestServer as the HTTP proxy, put the radar
 * picture and expert page they need, start the app through Phone.Start and then read named
 * elements of MainPage. Phone.Start already pumps the UI queue until the radar picture is in, so
 * later waits only cover the expert tab or a refresh. Disposing the server drains the UI queue
 * before its listener stops. The last two tests work on view models directly, and only one of them
 * uses a server.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melvevan.WeatherRadar.Controls;
using Melvevan.WeatherRadar.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace Melvevan.WeatherRadar.Tests
{
    /// <summary>
    /// 应用的工作：经 App 与它的框架所连起来的 MainPage
    /// </summary>
    public class MainPageTests
    {
        [Fact]
        public void App_NavigatesToMainPage_ResolvingEveryNameHandlerAndResource()
        {
            using (TestServer server = new TestServer())
            {
                // Phone.Start waits until a radar picture has loaded, so each test that starts the
                // app first puts a picture where the app will look for it.
                server.Put(Phone.RadarPath(Phone.NewestSlot()), Phone.Gif);
                MainPage page = Phone.Start();
                App app = (App)Application.Current;
                Assert.Same(app.RootFrame, app.RootVisual);
                // FindName returning non-null for each name shows that the page markup was loaded
                // and its named elements were registered on the page.
                foreach (string name in new[] { "LayoutRoot", "pivot", "stpRadar", "textBlock1", "brdImage", "prgRadar", "textBlock2", "textBlock3", "stpExpert" })
                {
                    Assert.NotNull(page.FindName(name));
                }
                Assert.IsType<Style>(app.Resources["NormalTextBoxStyle"]);
                // The first app-bar button is an icon button; Program and the refresh test click
                // it through a cast to ApplicationBarMenuItem.
                Assert.IsType<ApplicationBarIconButton>(((ApplicationBar)page.ApplicationBar).Buttons[0]);
                ImageNT imageNT = new ImageNT();
                // The ImageNT control carries the name ctlRoot itself, so FindName on it returns
                // the control.
                Assert.Same(imageNT, imageNT.FindName("ctlRoot"));
            }
        }

        [Fact]
        public void Radar_ShowsTheNewestSlotsPicture_ClippedToItsBorder()
        {
            using (TestServer server = new TestServer())
            {
                DateTime slot = Phone.NewestSlot();
                server.Put(Phone.RadarPath(slot), Phone.Gif);
                MainPage page = Phone.Start();
                // The text is compared with DateTime.ToString in the current culture, so the page
                // must format the slot the same way.
                Assert.Equal(slot.ToString(), page.Find<TextBlock>("textBlock1").Text);
                // The clip is a rectangle at the origin with the size of the 4×3 picture, and it
                // is the clip that Phone.Navigate waits for.
                Assert.Equal(new Rect(0, 0, 4, 3), ((RectangleGeometry)page.Find<Border>("brdImage").Clip).Rect);
                Assert.Equal(Visibility.Collapsed, page.Find<PerformanceProgressBar>("prgRadar").Visibility);
            }
        }

        [Fact]
        public void Radar_FallsBackFiveMinutesAtATime_PastMissingAndBrokenPictures()
        {
            using (TestServer server = new TestServer())
            {
                // Worked case: if the newest slot is 10:05, the server answers 404 for 10:05, the
                // 10:00 body fails to decode as a picture, and the page settles on 09:55.
                DateTime older = Phone.NewestSlot().AddMinutes(-10);
                server.Put(Phone.RadarPath(older), Phone.Gif);
                server.Put(Phone.RadarPath(older.AddMinutes(5)), "不是 GIF");
                MainPage page = Phone.Start();
                Assert.Equal(older.ToString(), page.Find<TextBlock>("textBlock1").Text);
            }
        }

        [Fact]
        public void Expert_ShowsEachParagraph_InTheNormalTextBoxStyle()
        {
            using (TestServer server = new TestServer())
            {
                server.Put(Phone.RadarPath(Phone.NewestSlot()), Phone.Gif);
                server.Put("/index/radar/top.htm", "<div>\r\n<p>第一段</p>\r\n<p>第二段</p>\r\n</div>");
                StackPanel expert = Phone.Start().Find<StackPanel>("stpExpert");
                // The expert tab loads separately from the radar, so the test waits for both
                // paragraphs instead of relying on the start-up wait.
                Phone.RunUntil(() => expert.Children.Count == 2);
                Assert.Equal(new[] { "第一段", "第二段" }, expert.Children.Cast<TextBox>().Select(t => t.Text));
                // Assert.Same requires every box to use the one shared resource instance, not
                // merely an equal style.
                Assert.All(expert.Children.Cast<TextBox>(), t => Assert.Same(Application.Current.Resources["NormalTextBoxStyle"], t.Style));
            }
        }

        [Fact]
        public void Refresh_RedoesTheTabOfTheSelectedPivotItem()
        {
            using (TestServer server = new TestServer())
            {
                server.Put(Phone.RadarPath(Phone.NewestSlot()), Phone.Gif);
                server.Put("/index/radar/top.htm", "<p>旧</p>");
                MainPage page = Phone.Start();
                StackPanel expert = page.Find<StackPanel>("stpExpert");
                PerformanceProgressBar progress = page.Find<PerformanceProgressBar>("prgRadar");
                Phone.RunUntil(() => expert.Children.Count == 1);
                ApplicationBarMenuItem refresh = (ApplicationBarMenuItem)((ApplicationBar)page.ApplicationBar).Buttons[0];

                // The page content is replaced before the click, so seeing 新 proves that refresh
                // made a new request.
                server.Put("/index/radar/top.htm", "<p>新</p>");
                // With the second pivot item selected, refresh redoes only the expert tab, and the
                // radar progress bar stays collapsed right after the click.
                page.Find<Pivot>("pivot").SelectedIndex = 1;
                refresh.RaiseClick();
                Assert.Equal(Visibility.Collapsed, progress.Visibility);
                Phone.RunUntil(() => expert.Children.Cast<TextBox>().Any(t => t.Text == "新"));

                page.Find<Pivot>("pivot").SelectedIndex = 0;
                refresh.RaiseClick();
                // On the first item the radar reload shows its progress bar within the click
                // itself. The test then waits for the bar to collapse so that no load outlives the
                // test.
                Assert.Equal(Visibility.Visible, progress.Visibility);
                Phone.RunUntil(() => progress.Visibility == Visibility.Collapsed);
            }
        }

        [Fact]
        public void NoNetwork_ExpertRefreshShowsTheMessage_AndTheAppGoesOn()
        {
            using (TestServer server = new TestServer())
            {
                server.Put(Phone.RadarPath(Phone.NewestSlot()), Phone.Gif);
                server.Put("/index/radar/top.htm", "<p>段</p>");
                MainPage page = null;
                // The whole start-up runs offline, and the output captured from standard output
                // holds the message box title and text. The app keeps running, with an empty
                // expert panel.
                string output = Phone.Offline(() => page = Phone.Start());
                Assert.Contains("天气雷达", output);
                Assert.Contains("无可用网络连接，请检查后重试", output);
                Assert.Empty(page.Find<StackPanel>("stpExpert").Children);
            }
        }

        [Fact]
        public void RadarTime_RoundsDownToFiveMinutes_AndNamesThePictureInUtc()
        {
            // Setting TZ and clearing TimeZoneInfo's cache makes the local zone Asia/Shanghai,
            // which is UTC+8 with no daylight saving, so the UTC names below are fixed.
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            RadarViewModel radar = new RadarViewModel();
            // Worked case: local 08:04:59 floors to 08:00, which is 00:00 UTC and appears in the
            // picture name. PreviousImage then steps back five minutes to 23:55 UTC on the
            // previous day and marks the model busy.
            radar.RadarTime = new DateTime(2026, 12, 10, 8, 4, 59, DateTimeKind.Local);
            Assert.Equal(new DateTime(2026, 12, 10, 8, 0, 0), radar.RadarTime);
            Assert.EndsWith("_pi_20261210000000000.gif", radar.ImageSource.AbsoluteUri);
            radar.PreviousImage();
            Assert.EndsWith("_pi_20261209235500000.gif", radar.ImageSource.AbsoluteUri);
            Assert.True(radar.IsBusy);
        }

        [Fact]
        public void Expert_KeepsNothing_FromAPageWithoutParagraphs()
        {
            using (TestServer server = new TestServer())
            {
                server.Put("/index/radar/top.htm", "<div>暂无解读</div>");
                ExpertViewModel expert = new ExpertViewModel();
                expert.Refresh();
                // The test waits first for the request to arrive, then for the queue to idle half
                // a second, so the response is handled before ExpertContent is checked.
                Phone.RunUntil(() => !server.Requests.IsEmpty);
                Deployment.Current.Dispatcher.Run(TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(5));
                // A page with no paragraph elements leaves ExpertContent null.
                Assert.Null(expert.ExpertContent);
            }
        }
    }
}
