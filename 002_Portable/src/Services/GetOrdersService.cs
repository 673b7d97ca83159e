/*
 * Periodically loads orders for a stored date range and sends them to the JavaScript function
 * orders.getOrders. The range is read from DataAccess under KeysDict.OrdersDateRange. On first
 * use, a seven-day window starting now in UTC is created and saved. An unsuccessful API result is
 * sent with ResultCode.Error, and an HTTP failure with ResultCode.BadGateway and no data, so the
 * page also learns of failures.
 */
using Portable.ApiServices;
using Portable.DAO;
using Portable.Helper;
using Portable.Models.API.Orders;
using System;
using System.Net.Http;

namespace Portable.Services
{
    class GetOrdersService : BaseService
    {
        public GetOrdersService()
        {
            action = RunAsync;
        }

        private Models.App.Orders.DateRange GetOrdersDateRange()
        {
            var range = DataAccess.Get<Models.App.Orders.DateRange>(KeysDict.OrdersDateRange);
            if (range == null)
            {
                // E.g. a first run at 10:00 UTC on day 1 gives a range ending at 10:00 UTC on day
                // 8; later ticks reuse the saved range, so it does not move forward.
                var startDate = DateTime.UtcNow;
                var endDate = startDate.AddDays(7);
                range = new Models.App.Orders.DateRange()
                {
                    StartDate = startDate,
                    EndDate = endDate
                };
                DataAccess.Save(KeysDict.OrdersDateRange, range);
            }
            return range;
        }

        private async void RunAsync(object sender, EventArgs args)
        {
            try
            {
                var result = await OrdersService.GetOrdersAsync(GetOrdersDateRange());
                var resultCode = ResultCode.OK;
                if (!result.success)
                {
                    resultCode = ResultCode.Error;
                }
                HybridResponseModel response = new HybridResponseModel();
                response.ResultCode = resultCode;
                // Orders are forwarded even when success is false.
                response.Data = result.orders;
                WebView.ExecuteJSFunction("orders.getOrders", response);
            }
            catch (HttpRequestException ex)
            {
                WebView.LogException(ex);
                WebView.ExecuteJSFunction("orders.getOrders", new HybridResponseModel() { Data = null, ResultCode = ResultCode.BadGateway });
            }
        }
    }
}
