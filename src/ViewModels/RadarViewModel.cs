/*
 * Holds the time of the radar picture on show and derives the picture's URI from it. Setting
 * RadarTime rounds the time down to a 5-minute slot and builds ImageSource from the UTC time of
 * that slot. It then raises change notifications for IsBusy, ImageSource and RadarTime, in that
 * order. Refresh and PreviousImage only move the time and let the setter do the rest.
 */
using System;
using System.ComponentModel;

namespace Melvevan.WeatherRadar.ViewModels
{
    public class RadarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 雷达图URI
        /// </summary>
        public Uri ImageSource
        {
            get { return m_ImageSource; }
            set
            {
                m_ImageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示应用程序是否正在忙于某些进程(例如服务器通信)。
        /// </summary>        
        public bool IsBusy
        {
            get { return m_IsBusy; }
            set
            {
                m_IsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// 雷达图时间
        /// </summary>
        public DateTime RadarTime
        {
            get { return m_RadarTime; }
            set
            {
                // Marks the model busy before the new URI is published. In this class, IsBusy is
                // otherwise set only once, to false, in the constructor.
                IsBusy = true;
                m_RadarTime = value;
                //取5的整数位
                int Num5 = (int)(Math.Floor((double)(m_RadarTime.Minute / 5)) * 5);
                m_RadarTime = new DateTime(m_RadarTime.Year,
                    m_RadarTime.Month, m_RadarTime.Day,
                    m_RadarTime.Hour,
                    Num5,
                    0, 0, DateTimeKind.Local);//5的整数倍时间
                //转成UTC时间
                m_RadarTime = m_RadarTime.ToUniversalTime();
                // The stamp uses the UTC time: local 14:35 in a UTC+8 zone gives an hour and
                // minute part of "0635".
                string FileName;
                FileName = RadarTime.Year.ToString("0000");
                FileName += RadarTime.Month.ToString("00");
                FileName += RadarTime.Day.ToString("00");
                FileName += RadarTime.Hour.ToString("00");
                FileName += RadarTime.Minute.ToString("00");
                //generate string of image source
                FileName = string.Format(m_ImageSourcePattern, FileName);
                ImageSource = new Uri(FileName, UriKind.Absolute);
                //转换回本地时间，用于界面显示
                m_RadarTime = m_RadarTime.ToLocalTime();
                OnPropertyChanged("RadarTime");
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public RadarViewModel()
        {
            IsBusy = false;
        }

        /// <summary>
        /// 上个图片
        /// </summary>
        public void PreviousImage()
        {
            // RadarTime is already on a 5-minute slot, so this lands on the previous slot. Before
            // any Refresh, RadarTime is DateTime.MinValue and AddMinutes(-5) throws.
            RadarTime = RadarTime.AddMinutes(-5);//上个图片
        }

        /// <summary>
        /// 刷新一个最新图片
        /// </summary>
        public void Refresh()
        {
            // Aims five minutes back, and the setter then rounds down: 14:37 becomes 14:32, which
            // gives the 14:30 slot.
            RadarTime = DateTime.Now.AddMinutes(-5);//取5分钟前的图片
        }

        /// <summary>
        /// 属性改变
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性改变触发
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region 私有变量
        private Uri m_ImageSource;
        private bool m_IsBusy;
        private DateTime m_RadarTime;
        private string m_ImageSourcePattern = "http://i.weather.com.cn/i/product/pic/l/sevp_aoc_rdcp_sldas_ebref_az9010_l88_pi_{0}00000.gif";
        #endregion
    }
}
