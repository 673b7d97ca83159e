/*
 * Describes the running device and app; IHybridWebViewPortable.GetDeviceInfo returns it.
 */
namespace Portable
{
    public interface IDeviceInfo
    {
        string Id { get; set; }
        string PushToken { get; set; }
        string Name { get; set; }
        string OSVersion { get; set; }
        string AppVersion { get; set; }
    }
}
