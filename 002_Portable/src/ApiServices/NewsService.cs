/*
 * Reads the news feed from the service root and handles a popup at "/popup/". A GET there fetches
 * the popup, and DontShowAgain sends a DELETE to that same URI with an empty anonymous object as
 * its body.
 */
using System;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Portable.Models.API.News;
using Portable.Helper;
using Portable.Config;
using Portable.Models.API;

namespace Portable.ApiServices
{
    static class NewsService
    {
        static string _baseUri = ConfigHelper.GetBaseUri();
        static string _serviceUri = Path.Combine(_baseUri, AppConfig.NewsUrl);

        public async static Task<NewsResponse> GetNews()
        {
            // The bare service root, with no extra segment, is the news list endpoint.
            var uri = new Uri(_serviceUri);
            return await JsonClient.Get<NewsResponse>(uri);
        }

        public async static Task<Popup> GetPopup()
        {
            var uri = new Uri(_serviceUri + "/popup/");
            return await JsonClient.Get<Popup>(uri);
        }

        public async static Task<Response> DontShowAgain()
        {
            var uri = new Uri(_serviceUri + "/popup/");
            return await JsonClient.Delete<object, Response>(new{}, uri);
        }

    }
}
