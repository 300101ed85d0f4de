// Stand-in for SimpleWifi, the library that reads the PC's Wi-Fi adapters through the Windows
// WLAN service; no registry serves it. It lists each wireless adapter that .NET reports as one
// access point (the network it is on); on a machine with no Wi-Fi adapter it finds none.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using SimpleWifi.Win32.Interop;

namespace SimpleWifi
{
    public enum WifiStatus
    {
        Disconnected,
        Connected
    }

    public class WifiStatusEventArgs : EventArgs
    {
        public WifiStatus NewStatus;
        public Guid InterfaceGuid;
    }

    public class Wifi
    {
        public event EventHandler<WifiStatusEventArgs> ConnectionStatusChanged;

        public List<AccessPoint> GetAccessPoints()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .Select(ni => new AccessPoint(ni))
                .ToList();
        }
    }

    public class AuthRequest
    {
        public AuthRequest(AccessPoint accessPoint)
        {
        }
    }

    public class AccessPoint
    {
        private readonly NetworkInterface adapter;
        private readonly DateTime seen = DateTime.Now;

        internal AccessPoint(NetworkInterface adapter)
        {
            this.adapter = adapter;
        }

        public bool IsConnected => adapter.OperationalStatus == OperationalStatus.Up;

        public string Name => adapter.Description;

        public string DisplayName => adapter.Description;

        public string InterfaceName => adapter.Name;

        public Guid InterfaceGuid
        {
            get
            {
                Guid guid;
                return Guid.TryParse(adapter.Id, out guid) ? guid : Guid.Empty;
            }
        }

        public WlanInterfaceState InterfaceState => IsConnected ? WlanInterfaceState.Connected : WlanInterfaceState.Disconnected;

        public TimeSpan GetIPUptime()
        {
            return DateTime.Now - seen;
        }

        // The stand-in joins no network: it calls back, on another thread, with whether the
        // adapter is up.
        public void ConnectAsync(AuthRequest request, bool overwriteProfile = false, Action<bool> onConnectComplete = null)
        {
            ThreadPool.QueueUserWorkItem(state => onConnectComplete?.Invoke(IsConnected));
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", DisplayName, InterfaceName);
        }
    }
}

namespace SimpleWifi.Win32.Interop
{
    public enum WlanInterfaceState
    {
        NotReady,
        Connected,
        AdHocNetworkFormed,
        Disconnecting,
        Disconnected,
        Associating,
        Discovering,
        Authenticating
    }
}
