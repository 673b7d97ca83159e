using Portable;

namespace Android.Models
{
    /// <summary>
    /// The device details HybridWebView reports to the shared code.
    /// </summary>
    public class DeviceInfo : IDeviceInfo
    {
        public string Id { get; set; }
        public string PushToken { get; set; }
        public string Name { get; set; }
        public string OSVersion { get; set; }
        public string AppVersion { get; set; }
    }
}
