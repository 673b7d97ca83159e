/*
 * Order form data, sent to the API as a NewOrderRequest and stored inside a Favorite. It carries
 * the contract, date and time window, job site, product and its extras, pumping and material
 * applications, and quantity with collection and reservation flags. It also holds notes, contact
 * person details, and repetition settings for repeated orders.
 */
using System;

namespace Portable.Models.App.Orders
{
    public class NewOrder
    {
        public string update_order_request_id { get; set; }
        public int contractId { get; set; }
        public string contractNumber { get; set; }
        public DateTime date { get; set; }
        /// <summary>
        /// timeFrom and timeTo are TimeSpan values kept apart from date, so a full start instant is
        /// date plus timeFrom.
        /// </summary>
        public TimeSpan timeFrom { get; set; }
        public TimeSpan timeTo { get; set; }
        public string jobSiteName { get; set; }
        public string jobSiteNumber { get; set; }
        public string productNumber { get; set; }
        public string productName { get; set; }
        public string productExtras { get; set; }
        public string pumping { get; set; }
        public string productExtrasJson { get; set; }
        public string materialApplications { get; set; }
        public bool collection { get; set; }
        public double orderQuantity { get; set; }
        public bool reservation { get; set; }
        public string unloadingCapacity1 { get; set; }
        public string unloadingCapacity2 { get; set; }
        public string dnInfo { get; set; }
        public string orderInfo { get; set; }
        public string invoiceInfo { get; set; }
        public string resource { get; set; }
        public string contactPersonName { get; set; }
        public string contactPersonPhone { get; set; }
        public string contactPersonEmail { get; set; }
        public bool repeatedOrder { get; set; }
        public string requestFrecuency { get; set; }
        public string frequencyValue { get; set; }
    }
}
