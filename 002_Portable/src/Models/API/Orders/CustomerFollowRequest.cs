/*
 * Request body holding a string array named follows.
 */
namespace Portable.Models.API.Orders
{
    public class CustomerFollowRequest
    {
        public string[] follows { get; set; }
    }
}
