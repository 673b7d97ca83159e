/*
 * Wraps the orders endpoints: each method builds one URI under a root resolved once from
 * ConfigHelper and AppConfig.OrdersUrl and hands it to a JsonClient verb. Several paths serve more
 * than one action, told apart by HTTP method. "/jobsites/" and "/customer/" are read with GET and
 * changed with PUT, and "/request/" creates with POST, updates with PUT and cancels with DELETE.
 * No method catches, so any exception from building the Uri or from JsonClient reaches the caller.
 */
using System;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Portable.Models.API.Orders;
using Portable.Helper;
using Portable.Models.App.Orders;
using Portable.Config;

namespace Portable.ApiServices
{
    static class OrdersService
    {
        static string _baseUri = ConfigHelper.GetBaseUri();
        /// <summary>
        /// Declared after _baseUri because static field initializers run in textual order. Swapped,
        /// Path.Combine would receive null and throw while the type initializes.
        /// </summary>
        static string _serviceUri = Path.Combine(_baseUri, AppConfig.OrdersUrl);

        public async static Task<JobSitesResponse> GetJobSitesAsync()
        {
            var uri = new Uri(_serviceUri + "/jobsites/");
            return await JsonClient.Get<JobSitesResponse>(uri);
        }

        /// <summary>
        /// Models.API.Response resolves through the enclosing Portable namespace, because
        /// Portable.Models.API is not imported here.
        /// </summary>
        public async static Task<Models.API.Response> SetFollowJobsitesAsync(JobSitesRequest request)
        {
            var uri = new Uri(_serviceUri + "/jobsites/");
            return await JsonClient.Put<JobSitesRequest, Models.API.Response>(request, uri);
        }

        public async static Task<Models.API.Response> SendMessageToPlant(DeliveryMessage request)
        {
            var uri = new Uri(_serviceUri + "/message/");
            return await JsonClient.Post<DeliveryMessage, Models.API.Response>(request, uri);
        }

        public async static Task<Models.API.Response> SetFollowCustomerAsync(CustomerFollowRequest request)
        {
            var uri = new Uri(_serviceUri + "/customer/");
            return await JsonClient.Put<CustomerFollowRequest, Models.API.Response>(request, uri);
        }

        public async static Task<CustomerResponse> GetCustomers()
        {
            var uri = new Uri(_serviceUri + "/customer/");
            return await JsonClient.Get<CustomerResponse>(uri);
        }
        
        public async static Task<ContractItemsResponse> GetContractItemsAsync(string contractId, string shipto_number)
        {
            var uri = new Uri(_serviceUri + "/contract/items/" + contractId + "/" + shipto_number);
            return await JsonClient.Get<ContractItemsResponse>(uri);
        }

        public async static Task<OrdersResponse> GetOrdersAsync(DateRange dateRange)
        {
            // .Date drops the time of day first, so a start at 14:30 is sent as 00:00 of that day,
            // and every call within one day builds the same URI.
            var startDateEpoch = dateRange.StartDate.Date.GetEpochTime();
            var endDateEpoch = dateRange.EndDate.Date.GetEpochTime();

            var uri = new Uri(_serviceUri + "/" + startDateEpoch + "/" + endDateEpoch);
            return await JsonClient.Get<OrdersResponse>(uri);
        }

        public async static Task<NewOrderResponse> MakeOrderRequest(NewOrder order)
        {
            var uri = new Uri(_serviceUri + "/request/");

            // When the IsNullOrEmpty check on update_order_request_id holds, the order is POSTed
            // as new. Any other value sends the same body to the same URI with PUT, as an update.
            if (order.update_order_request_id.IsNullOrEmpty())
            {
                return await JsonClient.Post<NewOrder, NewOrderResponse>(order, uri);
            }
            else
            {
                return await JsonClient.Put<NewOrder, NewOrderResponse>(order, uri);
            }
        }

        public async static Task<Models.API.Response> CancelOrderAsync(Portable.Models.API.Orders.Order order)
        {
            var uri = new Uri(_serviceUri + "/request/");
            // Cancelling is a DELETE on the same "/request/" URI, carrying the whole API Order as
            // the body.
            return await JsonClient.Delete<Portable.Models.API.Orders.Order, Models.API.Response>(order, uri);
        }

        public async static Task<Models.API.Response> SignDelivery(object signObj)
        {
            // signObj, rejectObj and data are untyped and passed on unchecked, so the body is
            // whatever shape the caller builds.
            var uri = new Uri(_serviceUri + "/delivery/sign");
            return await JsonClient.Post<object, Models.API.Response>(signObj, uri);
        }

        public async static Task<Models.API.Response> RejectDelivery(object rejectObj)
        {
            var uri = new Uri(_serviceUri + "/delivery/reject");
            return await JsonClient.Post<object, Models.API.Response>(rejectObj, uri);
        }

        public async static Task<Models.API.Response> ExportOrderList(object data)
        {
            var uri = new Uri(_serviceUri + "/export");
            return await JsonClient.Post<object, Models.API.Response>(data, uri);
        }

        public async static Task<ContractResponse> GetAlternativeContract(Portable.Models.App.Orders.ContractReq requestObj)
        {
            // Segments run jobsite_number, material_number, date, in that order. Each is appended
            // by its string form, so a null member leaves its segment empty.
            var uri = new Uri(_serviceUri + "/contract/future/" + requestObj.jobsite_number + "/" + requestObj.material_number + "/" + requestObj.date);
            return await JsonClient.Get<ContractResponse>(uri);
        }
    }
}
