/*
 * Start and end instants; GetOrdersService stores one as its orders window.
 */
using System;

namespace Portable.Models.App.Orders
{
    public class DateRange
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
