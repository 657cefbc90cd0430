/*
 * Code-behind for the main page, which shows a radar image and an expert text feed on a pivot. The
 * page creates both view models itself. The constructor binds the radar view model to stpRadar and
 * listens for property changes on both. The Loaded event and the refresh button tell the view
 * models to Refresh. Radar busy changes drive the progress bar, new expert text is rebuilt as a
 * stack of read-only text boxes, and the image control's load events feed back into the radar view
 * model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Melvevan.WeatherRadar.ViewModels;
using Microsoft.Phone.Controls;
using ImageTools.IO.Gif;
using ImageTools.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melvevan.WeatherRadar
{
    public partial class MainPage : PhoneApplicationPage
    {
        RadarViewModel m_RadarViewModel = new RadarViewModel();
        ExpertViewModel m_ExpertViewModel = new ExpertViewModel();

        // 构造函数
        public MainPage()
        {
            InitializeComponent();

            // Registers the ImageTools GIF decoder so images loaded through ImageTools can read
            // GIF data; it runs before Loaded starts the first refresh.
            Decoders.AddDecoder<GifDecoder>();

            stpRadar.DataContext = m_RadarViewModel;
            m_RadarViewModel.PropertyChanged += new PropertyChangedEventHandler(m_RadarViewModel_PropertyChanged);
            m_ExpertViewModel.PropertyChanged += new PropertyChangedEventHandler(m_ExpertViewModel_PropertyChanged);

            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        void m_RadarViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RadarViewModel rvm = sender as RadarViewModel;
            if (rvm == null) { return; }
            // Only IsBusy is handled; the bar spins and is shown while busy, and is stopped and
            // collapsed otherwise.
            if (e.PropertyName == "IsBusy")
            {
                if (rvm.IsBusy)
                {
                    prgRadar.IsIndeterminate = true;
                    prgRadar.Visibility = Visibility.Visible;
                }
                else
                {
                    prgRadar.IsIndeterminate = false;
                    prgRadar.Visibility = Visibility.Collapsed;
                }
            }
        }

        void m_ExpertViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ExpertViewModel evm = sender as ExpertViewModel;
            if (evm == null) { return; }

            if (e.PropertyName == "ExpertContent")
            {
                // Splits the text on blank lines: "a\r\n\r\nb\r\n\r\n" gives two boxes, "a" and
                // "b", because RemoveEmptyEntries drops the empty trailing piece.
                string[] strArray = { "\r\n\r\n" };
                string[] strs = evm.ExpertContent.Split(strArray, StringSplitOptions.RemoveEmptyEntries);
                // Old paragraphs are removed first, so each update replaces the panel's content
                // rather than adding to it.
                stpExpert.Children.Clear();
                foreach (string str in strs)
                {
                    TextBox tb = new TextBox();
                    tb.Text = str;
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.Style = Application.Current.Resources["NormalTextBoxStyle"] as Style;
                    tb.IsReadOnly = true;
                    tb.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    tb.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    tb.BorderThickness = new Thickness(0);

                    stpExpert.Children.Add(tb);
                }
            }
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            m_RadarViewModel.Refresh();
            m_ExpertViewModel.Refresh();
        }

        #region RadarImage's Handler

        void AnimatedImage_LoadingCompleted(object sender, EventArgs e)
        {
            // IsBusy is cleared here, once the image control reports it has loaded, so the
            // progress bar stays until the image is actually ready.
            m_RadarViewModel.IsBusy = false;
        }

        void AnimatedImage_LoadingFailed(object sender, UnhandledExceptionEventArgs e)
        {
            // On a failed load the view model is asked to step back to its previous image.
            m_RadarViewModel.PreviousImage();
        }

        # endregion

        private void brdImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Border b = sender as Border;
            if (b == null) { return; }
            // Clips the border to its own current size so content is not drawn outside it; the
            // clip is rebuilt on every resize.
            RectangleGeometry rg = new RectangleGeometry();
            rg.Rect = new Rect(0, 0, b.ActualWidth, b.ActualHeight);
            b.Clip = rg;
        }

        private void ApplicationBarIconButtonRefresh_Click(object sender, EventArgs e)
        {
            // Index 0 is the radar pivot item and 1 the expert one; any other index does nothing.
            if (pivot.SelectedIndex == 0)
            {
                m_RadarViewModel.Refresh();
            }
            else if (pivot.SelectedIndex == 1)
            {
                m_ExpertViewModel.Refresh();
            }
        }
    }
}
