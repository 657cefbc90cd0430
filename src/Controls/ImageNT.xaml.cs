/*
 * Shows a remote image. Setting ImageSrc starts an asynchronous download through HttpHelper's
 * image request; the returned bitmap goes into imgTarget, which is made visible, and
 * ImageDownloaded is raised. An optional PerformanceProgressBar is created on demand and spins
 * while a download is pending. ImageStretch is a plain dependency property that imgTarget's
 * bindings can reach, because the constructor makes this control their DataContext. The download
 * callback runs on the UI thread because the request helper dispatches it there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Melvevan.WeatherRadar.Utils;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using ImageTools.IO.Gif;
using ImageTools.IO;
using ImageTools;

namespace Melvevan.WeatherRadar.Controls
{
    public partial class ImageNT : UserControl
    {
        /// <summary>
        /// Created lazily by the IsShowProgressBar setter, so it stays null until that property is
        /// first assigned.
        /// </summary>
        private PerformanceProgressBar m_ProgressBar;
        private bool m_IsShowProgressBar;

        /// <summary>
        /// 是否显示进度条
        /// </summary>
        public bool IsShowProgressBar
        {
            get { return m_IsShowProgressBar; }
            set
            {
                m_IsShowProgressBar = value;
                // The bar is created and added on the first assignment, whether the value is true
                // or false, and it is never removed. Later assignments only change the flag.
                if (m_ProgressBar == null)
                {
                    m_ProgressBar = new PerformanceProgressBar();
                    LayoutRoot.Children.Add(m_ProgressBar);
                }
            }
        }

        /// <summary>
        /// 获取图片ImageSource
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return this.imgTarget.Source;
            }
        }

        /// <summary>
        /// 图片下载成功执行事件
        /// </summary>
        public event EventHandler ImageDownloaded;

        /// <summary>
        /// 图片拉伸模式
        /// </summary>
        public Stretch ImageStretch
        {
            get { return (Stretch)GetValue(ImageStretchProperty); }
            set { SetValue(ImageStretchProperty, value); }
        }

        /// <summary>
        /// 图片拉伸模式依赖属性
        /// </summary>
        public static readonly DependencyProperty ImageStretchProperty =
            DependencyProperty.Register("ImageStretch", typeof(Stretch), typeof(ImageNT), null);

        /// <summary>
        /// 图片链接
        /// </summary>
        public string ImageSrc
        {
            get { return (string)GetValue(ImageSrcProperty); }
            set { SetValue(ImageSrcProperty, value); }
        }

        /// <summary>
        /// 图片链接依赖属性
        /// </summary>
        public static readonly DependencyProperty ImageSrcProperty =
            DependencyProperty.Register("ImageSrc", typeof(string), typeof(ImageNT),
            new PropertyMetadata(OnImageSrcPropertyChanged));

        /// <summary>
        /// Runs on every ImageSrc change. A null new value is ignored, so clearing ImageSrc leaves
        /// the previous picture on screen.
        /// </summary>
        private static void OnImageSrcPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ImageNT placeHoldImageControl = (ImageNT)sender;
            string src = (string)args.NewValue;
            if (placeHoldImageControl == null || src == null)
                return;
            // Checking the flag first matters: m_ProgressBar exists only after IsShowProgressBar
            // has been assigned, and the flag can only be true after that.
            if (placeHoldImageControl.IsShowProgressBar)
            {
                placeHoldImageControl.m_ProgressBar.IsIndeterminate = true;
            }
            var image = new ExtendedImage();
            image.LoadingFailed += new EventHandler<System.UnhandledExceptionEventArgs>(desert_LoadingFailed);
            image.LoadingCompleted += new EventHandler(image_LoadingCompleted);
            image.UriSource = new Uri("/Images/Desert.jpg", UriKind.Relative);
            placeHoldImageControl.LoadSrcImage(src, (BitmapImage bitmapImage) =>
            {
                placeHoldImageControl.imgTarget.Source = bitmapImage;
                placeHoldImageControl.imgTarget.Visibility = Visibility.Visible;
                if (placeHoldImageControl.IsShowProgressBar)
                {
                    placeHoldImageControl.m_ProgressBar.IsIndeterminate = false;
                }
                if (placeHoldImageControl.ImageDownloaded != null)
                {
                    // Raised with a null sender and null args, so handlers cannot tell from the
                    // arguments which control finished.
                    placeHoldImageControl.ImageDownloaded(null, null);
                }
            });
        }

        private static void desert_LoadingFailed(object sender, System.UnhandledExceptionEventArgs e)
        { }

        /// <summary>
        /// Handles LoadingCompleted for the ExtendedImage created in OnImageSrcPropertyChanged, and
        /// registers the ImageTools GIF decoder.
        /// </summary>
        private static void image_LoadingCompleted(object sender, EventArgs e)
        {
            ImageTools.IO.Decoders.AddDecoder<GifDecoder>();
        }

        /// <summary>
        /// Calls back only when the response has no error and is a ResponseReceivedImageEventArgs.
        /// On failure nothing is called, so the progress bar stays indeterminate and
        /// ImageDownloaded is not raised.
        /// </summary>
        private void LoadSrcImage(string src, Action<BitmapImage> callback)
        {
            HttpHelper request = HttpHelper.CreateHttpImageRequest(src);
            request.BeginRequest((object s, ResponseReceivedEventArgs args) =>
            {
                ResponseReceivedImageEventArgs imageResult = args as ResponseReceivedImageEventArgs;
                if (args != null && args.Error == null && imageResult != null)
                {
                    callback(imageResult.BitmapImage);
                }
            }
            );
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ImageNT()
        {
            InitializeComponent();
            // Lets bindings declared on imgTarget resolve against this control's own properties,
            // such as ImageStretch.
            this.imgTarget.DataContext = this;
        }
    }
}
