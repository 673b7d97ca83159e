/*
 * Abstracts the host web view for shared code: loading HTML or views, running script and named JS
 * functions, and handling log files. It also covers device info, app visibility and closing, plus
 * a registry of IService instances looked up by type parameter.
 */
namespace Portable
{
    public interface IHybridWebViewPortable
    {
        string BasePath { get; }
        string EvaluateJavascript(string script);
        void LoadHtmlString(string html);
        void LoadView(string controller, string viewName);
        void LogException(System.Exception ex);
        string[] GetLogFiles();
        string[] GetLog(string file);
        void DeleteLogs(string[] files);
        bool IsAppVisible();
        void ExecuteJSFunction(string function, params object[] parameters);
        IDeviceInfo GetDeviceInfo();
        void RegisterService(IService service);
        IService GetService<T>();
        void ClearCache();
        void CloseApp();
    }
}
