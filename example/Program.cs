// 启动程序：做手机在启动时的那一份事。在 UI 线程上创建 App、引发 Launching、把 RootFrame 导航到 MainPage.xaml，
// 运行 UI 队列直至空闲或过了几秒，然后打印屏幕（替身对元素树的文字描述）。
// 之后标准输入的每一行是人的一个操作：refresh 点应用程序栏的刷新按钮，pivot N 把 Pivot 划到第 N 项；每次操作后同样运行并打印。
// 输入结束时引发 Closing 并退出。
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Melvevan.WeatherRadar.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Assigned inside the queued action, so app is read only after Run has processed the
            // queue. The page is likewise taken from the frame after navigation has run.
            App app = null;
            Run(() =>
            {
                app = new App();
                PhoneApplicationService.Current.RaiseLaunching();
                app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            });
            MainPage page = (MainPage)app.RootFrame.Content;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Removing empty entries lets extra spaces around or between the words still match
                // an operation.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "pivot")
                {
                    Run(() => ((Pivot)page.FindName("pivot")).SelectedIndex = int.Parse(words[1]));
                }
                else if (words.Length == 1 && words[0] == "refresh")
                {
                    // The refresh button sits at index 0 of the app bar, and the cast to
                    // ApplicationBarMenuItem reaches RaiseClick on it, as the tests do.
                    Run(() => ((ApplicationBarMenuItem)((ApplicationBar)page.ApplicationBar).Buttons[0]).RaiseClick());
                }
                else
                {
                    Console.WriteLine("操作有 refresh 和 pivot N");
                }
            }
            // Raised once ReadLine returns null at the end of input, after the last operation has
            // been run and printed.
            PhoneApplicationService.Current.RaiseClosing();
        }

        /// <summary>
        /// 在 UI 线程上做一个操作，运行 UI 队列直至空闲一秒或过了五秒，再打印屏幕
        /// </summary>
        private static void Run(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
            // BeginInvoke only queues the action, so the queue must be pumped here before the
            // screen reflects it.
            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
            Console.WriteLine(TextScreen.Describe(Application.Current.RootVisual));
        }
    }
}
