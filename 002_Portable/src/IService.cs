/*
 * Startable and stoppable service with interval and auto-reset settings, plus web view and data
 * access.
 */
namespace Portable
{
    public interface IService
    {
        int IntervalSeconds { get; set; }
        bool AutoReset { get; set; }
        IHybridWebViewPortable WebView { get; set; }
        IDataAccess DataAccess { get; set; }
        void Start();
        void Stop();
    }
}
