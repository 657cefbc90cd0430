/*
 * Plays the phone's part for the tests: it creates the App, navigates its frame, pumps the UI
 * dispatcher and switches the device network off through an environment variable. TestServer is a
 * loopback HTTP server that makes itself the process-wide proxy. A test starts a TestServer, Puts
 * the responses it wants, calls Start, then uses RunUntil and Find, and disposing the server
 * drains the UI queue before its listener closes. App, the dispatcher, the default proxy,
 * environment variables and Console.Out are all process-wide, so the assembly turns off parallel
 * test runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melvevan.WeatherRadar.Tests
{
    /// <summary>
    /// 测试做手机的那一份事：启动应用、运行 UI 队列、设定设备的网络
    /// </summary>
    internal static class Phone
    {
        /// <summary>
        /// 4×3 的 GIF
        /// </summary>
        public static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhBAADAIAAAAAAAP///ywAAAAABAADAAACCgRBEARBEARBEAUAOw==");

        /// <summary>
        /// 像手机那样创建 App，把它的框架导航到 MainPage
        /// </summary>
        public static MainPage Start()
        {
            // Creating the App sets Application.Current, which tests read afterwards.
            return Navigate(new App().RootFrame);
        }

        /// <summary>
        /// 把框架导航到 MainPage，运行 UI 队列直至它加载好雷达图，免得没做完的事留给下一个测试
        /// </summary>
        public static MainPage Navigate(PhoneApplicationFrame frame)
        {
            frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            // The cast relies on the frame's Content being the new page as soon as Navigate
            // returns.
            MainPage page = (MainPage)frame.Content;
            // The radar border gets its clip only once a picture is shown, so this waits out the
            // whole start-up load.
            RunUntil(() => page.Find<Border>("brdImage").Clip != null);
            return page;
        }

        public static void RunUntil(Func<bool> done)
        {
            // The predicate goes to Dispatcher.Run with ten-second limits, and the assert
            // afterwards turns a timeout into a test failure instead of a silent pass.
            Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10), done);
            Assert.True(done());
        }

        public static T Find<T>(this FrameworkElement element, string name)
        {
            // A missing name yields null, and an element of another type throws
            // InvalidCastException.
            return (T)element.FindName(name);
        }

        /// <summary>
        /// 五分钟前所在的雷达图时段
        /// </summary>
        public static DateTime NewestSlot()
        {
            DateTime time = DateTime.Now.AddMinutes(-5);
            // Worked case: at 10:13 the time five minutes earlier is 10:08, and integer division
            // floors the minutes to 5, giving 10:05. Seconds are dropped, and the Local kind lets
            // RadarPath convert the slot to UTC.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute / 5 * 5, 0, DateTimeKind.Local);
        }

        public static string RadarPath(DateTime slot)
        {
            // The slot is converted to UTC before formatting down to minutes, so the path matches
            // pictures named in UTC, as the view model names them.
            return "/i/product/pic/l/sevp_aoc_rdcp_sldas_ebref_az9010_l88_pi_" + slot.ToUniversalTime().ToString("yyyyMMddHHmm") + "00000.gif";
        }

        /// <summary>
        /// 在设备没有网络连接时做 action，返回其间写到标准输出的内容（消息框）
        /// </summary>
        public static string Offline(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Environment.SetEnvironmentVariable("PHONE_NETWORK", "None");
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Both are restored in finally, so an action that throws, such as a failed assert,
                // still leaves the console and network as later tests expect.
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("PHONE_NETWORK", null);
            }
            return output.ToString();
        }
    }

    /// <summary>
    /// 测试自己的 HTTP 服务器，在 127.0.0.1 上，同时是应用的 HTTP 代理：按请求路径回应放进来的内容（没有的回 404），
    /// 并记下收到的每个请求。结束时先让应用把手上的事做完
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which the constructor reads back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Keyed by path without query. Serve reads it on pool threads while tests Put on the test
        /// thread, hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, (int Status, byte[] Body)> m_Files = new ConcurrentDictionary<string, (int, byte[])>();

        public TestServer()
        {
            m_Listener.Start();
            // As the default proxy, this server receives requests for any host, such as api.test
            // or pics.test, and the request line then carries the full URL.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port);
            // The accept loop runs on the thread pool for the server's lifetime.
            Task.Run(Accept);
        }

        /// <summary>
        /// Each entry is the request head as text, including its blank line, followed by the body
        /// decoded as UTF-8, in the order enqueued.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public void Put(string path, byte[] body, int status = 200)
        {
            // Putting a path again replaces its response, which tests use to change a page between
            // loads.
            m_Files[path] = (status, body);
        }

        public void Put(string path, string body, int status = 200)
        {
            Put(path, Encoding.UTF8.GetBytes(body), status);
        }

        public void Dispose()
        {
            // Pumps the UI queue until it idles 300 ms, at most five seconds, so requests the app
            // still has in flight are answered before the listener stops.
            Deployment.Current.Dispatcher.Run(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(5));
            m_Listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Stopping the listener makes this pending accept throw, and the catch ends
                    // the loop.
                    client = await m_Listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Each connection is served on its own task, so one slow client does not hold up
                // the next accept.
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                List<byte> head = new List<byte>();
                // Reads one byte at a time until the last four bytes are CRLF CRLF, so no body
                // byte is consumed along with the head.
                while (head.Count < 4 || Encoding.ASCII.GetString(head.GetRange(head.Count - 4, 4).ToArray()) != "\r\n\r\n")
                {
                    int b = stream.ReadByte();
                    if (b < 0)
                    {
                        // A connection that closes before a full head arrives is dropped without a
                        // reply.
                        return;
                    }
                    head.Add((byte)b);
                }
                string text = Encoding.UTF8.GetString(head.ToArray());
                int length = 0;
                foreach (string line in text.Split("\r\n"))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        // Fifteen is the length of "Content-Length:", and int.Parse accepts the
                        // leading space. Without this header the body length stays zero.
                        length = int.Parse(line.Substring(15));
                    }
                }
                byte[] body = new byte[length];
                for (int read = 0; read < length;)
                {
                    // Read may return fewer bytes than asked, so this loops until the whole body
                    // is in.
                    read += stream.Read(body, read, length - read);
                }
                Requests.Enqueue(text + Encoding.UTF8.GetString(body));
                (int Status, byte[] Body) file;
                // Resolving the target against a fixed base gives the path for both a bare path
                // and a full proxy URL, and it drops the query, so /items?q=... finds /items.
                if (!m_Files.TryGetValue(new Uri(new Uri("http://host"), text.Split(' ')[1]).AbsolutePath, out file))
                {
                    file = (404, Encoding.UTF8.GetBytes("not found"));
                }
                // Content-Length and Connection: close let the client read exactly the body and
                // then end the exchange.
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + file.Status + " X\r\nContent-Length: " + file.Body.Length + "\r\nConnection: close\r\n\r\n"));
                stream.Write(file.Body);
            }
        }
    }
}
