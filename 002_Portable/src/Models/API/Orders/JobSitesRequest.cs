/*
 * Request body holding a string array named follows.
 */
namespace Portable.Models.API.Orders
{
    public class JobSitesRequest
    {
        public string[] follows { get; set; }
    }
}
