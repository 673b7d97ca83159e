/*
 * Bridges GPS requests from the hybrid page to native services. It can start and stop a repeating
 * truck location service and answer a one-off position request through a JavaScript callback. The
 * truck location service is registered on the web view. That is how a later start or stop call
 * finds the running instance.
 */
using System;
using System.Net.Http;
using Portable.ApiServices;
using Portable.DAO;
using Portable.Models.API.Gps;
using Portable.Services;

namespace Portable.Controller
{
    public class GpsController: IHybridController
    {
        private IHybridWebViewPortable webView;
        private IDataAccess dataAccess;

        public string ControllerName => "Gps";

        public GpsController(IHybridWebViewPortable webView, IDataAccess dataAccess)
        {
            this.webView = webView;
            this.dataAccess = dataAccess;
        }

        public void StopTruckLocationService()
        {
            IService service = webView.GetService<TruckLocationService>();
            service?.Stop();
        }

        /// <summary>
        /// The registered instance, if any, is stopped before a new one is built from the request
        /// model. Without this, its timer would keep running next to the replacement.
        /// </summary>
        public void InitTruckLocationService(HybridRequestModel<string> model)
        {
            IService service = webView.GetService<TruckLocationService>();
            service?.Stop();
            SettingsDAO settingsDao = new SettingsDAO(dataAccess);
            TruckLocationService truckLocationService = new TruckLocationService(model);
            truckLocationService.AutoReset = true;
            // GetSettings returns a new Settings when none is stored. In that case the interval is
            // whatever a fresh Settings holds, not a server value.
            truckLocationService.IntervalSeconds = settingsDao.GetSettings().gpsIntervalSeconds;
            truckLocationService.DataAccess = dataAccess;
            truckLocationService.WebView = webView;
            truckLocationService.Start();
            webView.RegisterService(truckLocationService);
        }

        /// <summary>
        /// Only HttpRequestException is caught here; in that case the page's callback receives
        /// BadGateway with no data.
        /// </summary>
        public async void GetLocation(HybridRequestModel<string> model)
        {
            try
            {
                LocationResponse positionResult = await GpsService.GetPosition(model.Data);
                // The whole position result is sent as Data even when success is false; only the
                // result code changes to Error.
                ResultCode resultCode = positionResult.success ? ResultCode.OK : ResultCode.Error;

                HybridResponseModel response = new HybridResponseModel
                {
                    ResultCode = resultCode,
                    Data = positionResult
                };
                webView.ExecuteJSFunction(model.Callback, response);
            }
            catch (HttpRequestException ex)
            {
                webView.LogException(ex);
                webView.ExecuteJSFunction(model.Callback,
                    new HybridResponseModel { Data = null, ResultCode = ResultCode.BadGateway});
            }
        }
    }
}
