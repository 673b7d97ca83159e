/*
 * Sends a NewOrder to the API unchanged, adding no members.
 */
using Portable.Models.App.Orders;

namespace Portable.Models.API.Orders
{
    class NewOrderRequest : NewOrder
    {
    }
}
