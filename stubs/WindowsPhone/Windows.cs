// 替身：Silverlight for Windows Phone 7.1 的 System.Windows 核心（依赖属性、元素树、最简布局、应用程序、UI 线程、消息框）。
// 只有本应用用到的成员。手机是宿主和设备：这里没有渲染器，屏幕以元素树的文字描述代替（TextScreen）。
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public enum Visibility { Visible, Collapsed }
    public enum TextWrapping { NoWrap, Wrap }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public class RoutedEventArgs : EventArgs { }
    public class SizeChangedEventArgs : RoutedEventArgs { }
    public class Style { public Type TargetType { get; set; } }
    public class ResourceDictionary : Dictionary<object, object> { }
    /// <summary>
    /// A negative Width or Height is accepted here, whereas Silverlight's Rect constructor throws
    /// for it.
    /// </summary>
    public record struct Rect(double X, double Y, double Width, double Height);

    public struct Thickness
    {
        public Thickness(double uniformLength) : this()
        {
            Left = Top = Right = Bottom = uniformLength;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>
    /// 依赖属性：值存在 DependencyObject 里，改变时执行元数据的回调
    /// </summary>
    public class DependencyProperty
    {
        internal string m_Name;
        internal object m_DefaultValue;
        internal PropertyMetadata m_Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The default is always the type's default (zero, false or null), because
            // PropertyMetadata here carries only the change callback. Silverlight's
            // PropertyMetadata can also supply its own default value.
            return new DependencyProperty
            {
                m_Name = name,
                m_DefaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null,
                m_Metadata = typeMetadata
            };
        }
    }

    public class PropertyMetadata
    {
        internal PropertyChangedCallback m_Callback;

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            m_Callback = propertyChangedCallback;
        }
    }

    public class DependencyPropertyChangedEventArgs
    {
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> m_Values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// 依赖属性的值改变（绑定以此跟随）
        /// </summary>
        internal event Action<string> ValueChanged;

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return m_Values.TryGetValue(dp, out value) ? value : dp.m_DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            m_Values[dp] = value;
            if (Equals(oldValue, value))
            {
                return;
            }
            if (dp.m_Metadata != null && dp.m_Metadata.m_Callback != null)
            {
                dp.m_Metadata.m_Callback(this, new DependencyPropertyChangedEventArgs { OldValue = oldValue, NewValue = value });
            }
            ValueChanged?.Invoke(dp.m_Name);
        }
    }

    public class UIElement : DependencyObject
    {
        private Visibility m_Visibility;

        public Visibility Visibility
        {
            get { return m_Visibility; }
            set { m_Visibility = value; InvalidateMeasure(); }
        }

        public Geometry Clip { get; set; }

        public virtual void InvalidateMeasure()
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        private object m_DataContext;
        private bool m_HasDataContext;
        internal Dictionary<string, object> m_NameScope;
        internal readonly List<BindingExpression> m_Bindings = new List<BindingExpression>();

        public string Name { get; set; }
        public FrameworkElement Parent { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public Style Style { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double ActualWidth { get; private set; }
        public double ActualHeight { get; private set; }
        /// <summary>
        /// Loaded is raised only by code that calls RaiseLoaded, and it does not pass to child
        /// elements. Silverlight raises Loaded for each element in the tree.
        /// </summary>
        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// 数据上下文：本元素没有设置时继承父元素的
        /// </summary>
        public object DataContext
        {
            get { return m_HasDataContext ? m_DataContext : Parent?.DataContext; }
            set
            {
                m_DataContext = value;
                m_HasDataContext = true;
                RefreshBindings();
            }
        }

        /// <summary>
        /// 在本元素所属 XAML 的 x:Name 中查找
        /// </summary>
        public object FindName(string name)
        {
            // Only a name table set on this very element is searched, so an element without one
            // gives null. Silverlight searches the namescope the element belongs to.
            object element = null;
            m_NameScope?.TryGetValue(name, out element);
            return element;
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        /// <summary>
        /// 把子元素挂到本元素下（adopt 为 false 时取下），它继承的绑定随之更新
        /// </summary>
        internal void Adopt(object child, bool adopt)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                element.Parent = adopt ? this : null;
                element.RefreshBindings();
            }
            InvalidateMeasure();
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        private void RefreshBindings()
        {
            foreach (BindingExpression binding in m_Bindings)
            {
                binding.Refresh(false);
            }
            foreach (FrameworkElement child in LogicalChildren)
            {
                child.RefreshBindings();
            }
        }

        /// <summary>
        /// 最简布局：元素取其内容的大小（图片取像素大小，其余取子元素中最大的）
        /// </summary>
        protected virtual (double Width, double Height) MeasureContent()
        {
            double width = 0, height = 0;
            foreach (FrameworkElement child in LogicalChildren)
            {
                width = Math.Max(width, child.ActualWidth);
                height = Math.Max(height, child.ActualHeight);
            }
            return (width, height);
        }

        /// <summary>
        /// 重算大小；变了就引发 SizeChanged，并让父元素重算
        /// </summary>
        public override void InvalidateMeasure()
        {
            // Measuring runs at once on each call and SizeChanged fires inside it, followed by the
            // parent's re-measure. Silverlight instead queues layout and raises SizeChanged after
            // the layout pass.
            var size = Visibility == Visibility.Collapsed ? (0, 0) : MeasureContent();
            if (size.Width == ActualWidth && size.Height == ActualHeight)
            {
                return;
            }
            ActualWidth = size.Width;
            ActualHeight = size.Height;
            SizeChanged?.Invoke(this, new SizeChangedEventArgs());
            Parent?.InvalidateMeasure();
        }

        /// <summary>
        /// 屏幕上的一行：类型、x:Name、文字（Text、Header 或 Content）、是否折叠
        /// </summary>
        public override string ToString()
        {
            StringBuilder line = new StringBuilder(GetType().Name);
            if (!string.IsNullOrEmpty(Name))
            {
                line.Append(' ').Append(Name);
            }
            foreach (string property in new[] { "Text", "Header", "Content" })
            {
                if (GetType().GetProperty(property)?.GetValue(this) is string text)
                {
                    line.Append(" \"").Append(text).Append('"');
                }
            }
            if (Visibility == Visibility.Collapsed)
            {
                line.Append(" [Collapsed]");
            }
            return line.ToString();
        }
    }

    /// <summary>
    /// 替身没有渲染器：屏幕是元素树的文字描述，一行一个元素，折叠的元素不展开
    /// </summary>
    public static class TextScreen
    {
        public static string Describe(UIElement root)
        {
            StringBuilder screen = new StringBuilder();
            Describe(root as FrameworkElement, 0, screen);
            return screen.ToString();
        }

        private static void Describe(FrameworkElement element, int depth, StringBuilder screen)
        {
            if (element == null)
            {
                return;
            }
            screen.Append(' ', depth * 2).Append(element).AppendLine();
            if (element.Visibility == Visibility.Visible)
            {
                foreach (FrameworkElement child in element.LogicalChildren)
                {
                    Describe(child, depth + 1, screen);
                }
            }
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// 读应用的内容文件（在应用目录下）；没有时返回 null
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // Only loose files under the application directory are found, looked up by the URI's
            // text with its leading slashes removed. Silverlight also resolves resources built
            // into assemblies, such as ;component/ paths.
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    /// <summary>
    /// 替身的消息框：把标题和文字写到标准输出，回答“确定”
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[" + caption + "] " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// 唯一的 UI 线程：BeginInvoke 把工作排进队列，宿主（启动程序或测试）在自己的线程上用 Run 运行队列
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action a)
        {
            m_Queue.Add(a);
        }

        /// <summary>
        /// 宿主调用：运行队列，直至 done 成立、队列空闲了 idle 之久或过了 limit。
        /// 工作抛出的异常引发 Application.UnhandledException，没有处理的照旧抛出，如手机上结束应用
        /// </summary>
        public void Run(TimeSpan idle, TimeSpan limit, Func<bool> done = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Action work;
            while ((done == null || !done()) && watch.Elapsed < limit)
            {
                TimeSpan left = limit - watch.Elapsed;
                if (!m_Queue.TryTake(out work, left < idle ? left : idle))
                {
                    return;
                }
                try
                {
                    work();
                }
                catch (Exception ex) when (Application.Current != null)
                {
                    ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex, false);
                    Application.Current.OnUnhandledException(args);
                    if (!args.Handled)
                    {
                        throw;
                    }
                }
            }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            // contentType is dropped and no ContentType property exists here, unlike Silverlight's
            // StreamResourceInfo.
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Ink
{
    /// <summary>
    /// 只为让应用的 using System.Windows.Ink 成立；应用不用其中的类型
    /// </summary>
    internal class NamespacePlaceholder
    {
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// 只为让应用的 using System.Windows.Media.Animation 成立；应用不用其中的类型
    /// </summary>
    internal class NamespacePlaceholder
    {
    }
}
