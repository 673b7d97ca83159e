/*
 * Polls GpsService for the position named by the request's Data and sends each result to the
 * JavaScript function named by the request's Callback. The result code is OK or Error, following
 * the result's success flag.
 */
using Portable.ApiServices;
using System;
using System.Net.Http;

namespace Portable.Services
{
    class TruckLocationService : BaseService
    {
        private HybridRequestModel<string> _model { get; set; }

        public TruckLocationService(HybridRequestModel<string> model)
        {
            action = RunAsync;
            _model = model;
        }

        private async void RunAsync(object sender, EventArgs args)
        {
            try
            {
                var positionResult = await GpsService.GetPosition(_model.Data);
                ResultCode resultCode = positionResult.success ? ResultCode.OK : ResultCode.Error;
                HybridResponseModel response = new HybridResponseModel();
                response.ResultCode = resultCode;
                response.Data = positionResult;
                WebView.ExecuteJSFunction(_model.Callback, response);
            }
            catch (HttpRequestException ex)
            {
                // HTTP failures are only logged, so no callback is sent for that tick.
                WebView.LogException(ex);
            }
        }
    }
}
