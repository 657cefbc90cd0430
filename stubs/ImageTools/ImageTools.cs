// 替身：ImageTools 图片库的小型可用替代，只有本应用用到的成员。
// ExtendedImage 设置 UriSource 即下载（绝对地址经标准的 HTTP 代理设置，相对地址读应用的内容文件），
// 用 Decoders 注册的解码器解码（GifDecoder 用 StbImageSharp 真正解码 GIF），在 UI 线程上引发 LoadingCompleted 或 LoadingFailed。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Resources;
using System.Windows.Threading;
using ImageTools.IO;
using StbImageSharp;

namespace ImageTools
{
    public class ExtendedImage
    {
        private Uri m_UriSource;

        public Uri UriSource
        {
            get { return m_UriSource; }
            set
            {
                m_UriSource = value;
                Load(value);
            }
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public event EventHandler LoadingCompleted;
        public event EventHandler<UnhandledExceptionEventArgs> LoadingFailed;

        internal void SetPixels(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
        }

        private async void Load(Uri uri)
        {
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            try
            {
                byte[] data = await Download(uri);
                IImageDecoder decoder = Decoders.GetAvailableDecoders().FirstOrDefault(d => d.IsSupportedFileFormat(data))
                    ?? throw new NotSupportedException("没有能解码该图片的解码器：" + uri);
                decoder.Decode(this, new MemoryStream(data));
                dispatcher.BeginInvoke(() => LoadingCompleted?.Invoke(this, EventArgs.Empty));
            }
            catch (Exception ex)
            {
                dispatcher.BeginInvoke(() => LoadingFailed?.Invoke(this, new UnhandledExceptionEventArgs(ex, false)));
            }
        }

        private static async Task<byte[]> Download(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                StreamResourceInfo info = Application.GetResourceStream(uri) ?? throw new FileNotFoundException(uri.OriginalString);
                using (MemoryStream memory = new MemoryStream())
                using (info.Stream)
                {
                    info.Stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            using (HttpClient client = new HttpClient(new HttpClientHandler { Proxy = WebRequest.DefaultWebProxy }))
            {
                return await client.GetByteArrayAsync(uri);
            }
        }
    }
}

namespace ImageTools.IO
{
    public interface IImageDecoder
    {
        bool IsSupportedFileFormat(byte[] header);
        void Decode(ExtendedImage image, Stream stream);
    }

    public static class Decoders
    {
        private static readonly List<Type> s_Decoders = new List<Type>();

        public static void AddDecoder<TDecoder>() where TDecoder : IImageDecoder
        {
            lock (s_Decoders)
            {
                if (!s_Decoders.Contains(typeof(TDecoder)))
                {
                    s_Decoders.Add(typeof(TDecoder));
                }
            }
        }

        public static IEnumerable<IImageDecoder> GetAvailableDecoders()
        {
            lock (s_Decoders)
            {
                return s_Decoders.Select(t => (IImageDecoder)Activator.CreateInstance(t)).ToList();
            }
        }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder : IImageDecoder
    {
        public bool IsSupportedFileFormat(byte[] header)
        {
            return header.Length >= 6 && Encoding.ASCII.GetString(header, 0, 6) is "GIF87a" or "GIF89a";
        }

        public void Decode(ExtendedImage image, Stream stream)
        {
            // Only the width and height of the decoded GIF are kept. The pixels and any further
            // frames are dropped, whereas ImageTools stores the decoded frames in the
            // ExtendedImage.
            ImageResult result = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            image.SetPixels(result.Width, result.Height);
        }
    }
}

namespace ImageTools.Controls
{
    /// <summary>
    /// 显示 ExtendedImage（大小取其像素大小），并转发它的加载完成与失败
    /// </summary>
    public class AnimatedImage : FrameworkElement
    {
        private ExtendedImage m_Source;

        public ExtendedImage Source
        {
            get { return m_Source; }
            set
            {
                if (m_Source != null)
                {
                    m_Source.LoadingCompleted -= OnLoadingCompleted;
                    m_Source.LoadingFailed -= OnLoadingFailed;
                }
                m_Source = value;
                if (value != null)
                {
                    value.LoadingCompleted += OnLoadingCompleted;
                    value.LoadingFailed += OnLoadingFailed;
                }
                InvalidateMeasure();
            }
        }

        public event EventHandler LoadingCompleted;
        public event EventHandler<UnhandledExceptionEventArgs> LoadingFailed;

        private void OnLoadingCompleted(object sender, EventArgs e)
        {
            InvalidateMeasure();
            LoadingCompleted?.Invoke(this, e);
        }

        private void OnLoadingFailed(object sender, UnhandledExceptionEventArgs e)
        {
            LoadingFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Nothing is drawn or animated here, and the element only takes the image's pixel size.
        /// ImageTools' AnimatedImage plays the GIF's frames.
        /// </summary>
        protected override (double Width, double Height) MeasureContent()
        {
            return m_Source == null ? (0, 0) : (m_Source.PixelWidth, m_Source.PixelHeight);
        }

        public override string ToString()
        {
            return base.ToString() + " " + m_Source?.UriSource + " " + ActualWidth + "x" + ActualHeight;
        }
    }

    /// <summary>
    /// 把图片地址转换成开始下载的 ExtendedImage
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Uri uri = value as Uri;
            return uri == null ? null : new ExtendedImage { UriSource = uri };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
