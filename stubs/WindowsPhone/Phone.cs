// 替身：Microsoft.Phone（页面、框架、Pivot、应用程序栏、应用程序服务、网络信息）、手机工具包的 PerformanceProgressBar 与 System.Net.HttpUtility。
// 只有本应用用到的成员。生命周期事件和人的点按由宿主（启动程序或测试）引发；设备的网络连接由环境变量 PHONE_NETWORK 设定。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2 }

    public class PhoneApplicationPage : UserControl
    {
        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
    }

    /// <summary>
    /// 框架：按 uri 所指 XAML 的 x:Class 建页面并显示，前一页进后退堆栈；页面的 Loaded 排进 UI 队列
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly NavigationService m_NavigationService = new NavigationService();
        private Uri m_Source;

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// The page is built and shown, and Navigated is raised, before Navigate returns, whereas
        /// the phone completes navigation asynchronously. A page that cannot be built raises
        /// NavigationFailed here, and then the exception is rethrown.
        /// </summary>
        public bool Navigate(Uri source)
        {
            PhoneApplicationPage page;
            try
            {
                page = (PhoneApplicationPage)Activator.CreateInstance(XamlLoader.ClassOf(source));
            }
            catch
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                throw;
            }
            if (m_Source != null)
            {
                m_NavigationService.m_BackStack.Insert(0, new JournalEntry { Source = m_Source });
            }
            m_Source = source;
            page.NavigationService = m_NavigationService;
            Content = page;
            Navigated?.Invoke(this, new NavigationEventArgs());
            Deployment.Current.Dispatcher.BeginInvoke(page.RaiseLoaded);
            return true;
        }
    }

    public class Pivot : ItemsControl
    {
        public object Title { get; set; }
        public int SelectedIndex { get; set; }

        public override string ToString()
        {
            return base.ToString() + " SelectedIndex=" + SelectedIndex;
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
#pragma warning disable CS0067 // 应用切到后台、回到前台时由手机引发；这个宿主不切换
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
#pragma warning restore CS0067
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// 宿主调用：应用启动
        /// </summary>
        public void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        /// <summary>
        /// 宿主调用：应用关闭
        /// </summary>
        public void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(SystemTray), null);

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
        }
    }

    public interface IApplicationBar { }

    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        /// <summary>
        /// Buttons takes any number of items of any type, whereas the phone's ApplicationBar allows
        /// at most four buttons.
        /// </summary>
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>
        /// 宿主调用：人点了它
        /// </summary>
        public void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Ethernet, Wireless80211, MobileBroadbandGsm }

    /// <summary>
    /// 设备的网络连接：默认有 Wi-Fi；环境变量 PHONE_NETWORK 可设为 None、Ethernet（连着 Zune）等
    /// </summary>
    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            // The value comes from PHONE_NETWORK, parsed without regard to case, and a value that
            // names no member throws ArgumentException. On the phone the value comes from the
            // device.
            get { return Enum.Parse<NetworkInterfaceType>(Environment.GetEnvironmentVariable("PHONE_NETWORK") ?? "Wireless80211", true); }
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
