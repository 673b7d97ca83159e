/*
 * Looks up positions for a dn_number by appending "/GetPositions/" and the number to a service
 * root built once at type initialization. It then awaits JsonClient.Get for a LocationResponse.
 */
using System;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Portable.Models.API.Gps;
using Portable.Helper;
using Portable.Models.API;
using Portable.Config;

namespace Portable.ApiServices
{
    static class GpsService
    {
        static string _baseUri = ConfigHelper.GetBaseUri();
        static string _serviceUri = Path.Combine(_baseUri, AppConfig.GpsUrl);

        public async static Task<LocationResponse> GetPosition(string dn_number)
        {
            var uri = new Uri(_serviceUri + "/GetPositions/" + dn_number);
            return await JsonClient.Get<LocationResponse>(uri);
        }

    }
}
