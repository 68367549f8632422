/*
 * Provides one shared NetworkMgr, created lazily on the first read of GetInstance. It broadcasts
 * "WifiStatusChanged" through MessagingCenter only while the device reports a connection.
 */
using System;
using Plugin.Connectivity.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Connectivity;
using Xamarin.Forms;
using DorriRo.Http;
using DorriRo.Properties;
using Newtonsoft.Json;

namespace DorriRo.NetworkState
{
    public class NetworkMgr
    {

        private static readonly Lazy<NetworkMgr> lazy = new Lazy<NetworkMgr>(() => new NetworkMgr());

        public static NetworkMgr GetInstance
        {
            get { return lazy.Value; }
        }

        private NetworkMgr()
        {

        }
        public void JSGetWifiState()
        {
            var connection = CrossConnectivity.Current.IsConnected;
            if (false == connection)
            {
                // When the device is offline no message is sent, so subscribers hear only about
                // connected states.
                return;
            }
            string content = "WifiStatusChanged";
            // The string serves as both sender and message name, so subscribers register with
            // Subscribe<string> and "WifiStatusChanged".
            MessagingCenter.Send<string>(content, "WifiStatusChanged");
        }

    }

}
