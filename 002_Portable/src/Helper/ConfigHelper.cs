using System.IO;
using Portable.Config;

namespace Portable.Helper
{
    /// <summary>
    /// The backend addresses of the environment that AppConfig.Environment names (dev, qa or
    /// prod).
    /// </summary>
    static class ConfigHelper
    {
        /// <summary>
        /// The environment's base URL joined with the API version, e.g. "http://host/v1/".
        /// </summary>
        public static string GetBaseUri()
        {
            string baseUrl;
            switch (AppConfig.Environment)
            {
                case "prod": baseUrl = AppConfig.BaseUrlProd; break;
                case "qa": baseUrl = AppConfig.BaseUrlQa; break;
                default: baseUrl = AppConfig.BaseUrlDev; break;
            }
            return Path.Combine(baseUrl, AppConfig.ApiVersion);
        }

        public static string GetWebsocketUri()
        {
            switch (AppConfig.Environment)
            {
                case "prod": return AppConfig.WebsocketUriProd;
                case "qa": return AppConfig.WebsocketUriQa;
                default: return AppConfig.WebsocketUriDev;
            }
        }
    }
}
