// 替身：Silverlight for Windows Phone 7.1 的控件、媒体、图片与导航类型（System.Windows.Controls、.Media、.Media.Imaging、.Navigation）。
// 只有本应用用到的成员；图片用 StbImageSharp 真正解码，没有渲染。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using StbImageSharp;

namespace System.Windows.Controls
{
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>
    /// 子元素集合：加入、清空时挂接或取下父元素
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement m_Owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// Only adding and clearing attach or detach a parent here. A removed or replaced item
        /// keeps its Parent, and an element that already has a parent is taken again. Silverlight
        /// detaches removed elements and throws for an element that is already another element's
        /// child.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            m_Owner.Adopt(item, true);
        }

        protected override void ClearItems()
        {
            List<UIElement> items = this.ToList();
            base.ClearItems();
            foreach (UIElement item in items)
            {
                m_Owner.Adopt(item, false);
            }
        }
    }

    public class Control : FrameworkElement
    {
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public Thickness BorderThickness { get; set; }
    }

    public class ContentControl : Control
    {
        private object m_Content;

        public object Content
        {
            get { return m_Content; }
            set
            {
                Adopt(m_Content, false);
                m_Content = value;
                Adopt(value, true);
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return new[] { m_Content }.OfType<FrameworkElement>(); }
        }
    }

    public class UserControl : ContentControl { }
    public class ScrollViewer : ContentControl { }

    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new UIElementCollection(this);
        }

        public UIElementCollection Items { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Items.OfType<FrameworkElement>(); }
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.OfType<FrameworkElement>(); }
        }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel
    {
        /// <summary>
        /// 子元素自上而下排列：宽取最大，高相加
        /// </summary>
        protected override (double Width, double Height) MeasureContent()
        {
            return (LogicalChildren.Select(c => c.ActualWidth).DefaultIfEmpty().Max(), LogicalChildren.Sum(c => c.ActualHeight));
        }
    }

    /// <summary>
    /// Border here is a ContentControl with Content and no Child, and its size ignores
    /// BorderThickness. Silverlight's Border is a FrameworkElement with a Child property.
    /// </summary>
    public class Border : ContentControl { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public bool IsReadOnly { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
    }

    public class Image : FrameworkElement
    {
        private ImageSource m_Source;

        public ImageSource Source
        {
            get { return m_Source; }
            set { m_Source = value; InvalidateMeasure(); }
        }

        public Stretch Stretch { get; set; }

        /// <summary>
        /// The size is always the bitmap's pixel size and Stretch is ignored, whereas Silverlight
        /// scales the image to the space layout gives it.
        /// </summary>
        protected override (double Width, double Height) MeasureContent()
        {
            BitmapSource bitmap = m_Source as BitmapSource;
            return bitmap == null ? (0, 0) : (bitmap.PixelWidth, bitmap.PixelHeight);
        }

        public override string ToString()
        {
            return base.ToString() + " " + ActualWidth + "x" + ActualHeight;
        }
    }
}

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public abstract class ImageSource { }
    public abstract class Brush { }
    public abstract class Geometry { }

    public class SolidColorBrush : Brush
    {
        public Drawing.Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>
        /// 解码图片（PNG、JPEG、GIF 等）；不是图片的数据抛出异常
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream data = new MemoryStream();
            streamSource.CopyTo(data);
            // GIF and the other formats StbImageSharp reads decode here, whereas Silverlight's
            // BitmapImage decodes only JPEG and PNG.
            ImageResult image = ImageResult.FromMemory(data.ToArray(), ColorComponents.RedGreenBlueAlpha);
            PixelWidth = image.Width;
            PixelHeight = image.Height;
        }
    }

    public class BitmapImage : BitmapSource { }
}

namespace System.Windows.Navigation
{
    public class JournalEntry
    {
        public Uri Source { get; internal set; }
    }

    public class NavigationEventArgs : EventArgs { }
    public class NavigationFailedEventArgs : EventArgs { }

    /// <summary>
    /// 框架的后退堆栈，最近的在前
    /// </summary>
    public class NavigationService
    {
        internal readonly List<JournalEntry> m_BackStack = new List<JournalEntry>();

        public IEnumerable<JournalEntry> BackStack
        {
            get { return m_BackStack.ToArray(); }
        }

        public JournalEntry RemoveBackEntry()
        {
            JournalEntry entry = m_BackStack[0];
            m_BackStack.RemoveAt(0);
            return entry;
        }
    }
}
