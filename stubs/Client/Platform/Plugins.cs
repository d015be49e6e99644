// Stand-ins for Plugin.CurrentActivity, Plugin.DeviceInfo and Plugin.Connectivity, answered from the device.
using System.Linq;
using System.Net.NetworkInformation;
using Headless;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        global::Android.App.Activity Activity { get; set; }
        void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    /// <summary>After Init it follows the activity the device has in front.</summary>
    class CurrentActivityImplementation : ICurrentActivity
    {
        global::Android.App.Activity set;

        public global::Android.App.Activity Activity
        {
            get => Phone.CurrentActivity ?? set;
            set => set = value;
        }

        public void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            set = activity;
        }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    class DeviceInfoImplementation : IDeviceInfo
    {
        public string Id => Phone.AndroidId;
        public string Model => global::Android.OS.Build.Model;
        public string Version => global::Android.OS.Build.VERSION.Release;
        public Platform Platform => Platform.Android;
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Android,
        iOS,
        WindowsPhone,
        Windows,
    }

    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
        string Version { get; }
        Platform Platform { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    /// <summary>
    /// IsConnected here is true when any network interface of the host machine is up, unlike the
    /// plugin on Android, which asks the phone's connectivity service about its active network.
    /// </summary>
    class ConnectivityImplementation : IConnectivity
    {
        /// <summary>True when a network interface of this machine is up.</summary>
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up);
    }
}

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Only IsConnected is declared here, whereas the plugin's interface also has connection types,
    /// reachability checks and a change event.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}
