/*
 * Two static checks on the phone's current network interface type, each read fresh on every
 * access.
 */
using Microsoft.Phone.Net.NetworkInformation;

namespace Melvevan.WeatherRadar.Utils
{
    public class NetworkHelper
    {
        /// <summary>
        /// 手机是否连接到和Zune上
        /// </summary>
        public static bool IsZuneConnected
        {
            get
            {
                // True only when the interface type is Ethernet.
                return NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet;
            }
        }

        /// <summary>
        /// 返回一个值，该值指示此设备是否具有连接
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                // True for any interface type other than None.
                return NetworkInterface.NetworkInterfaceType != NetworkInterfaceType.None;
            }
        }
    }
}
