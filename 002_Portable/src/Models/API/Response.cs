/*
 * Base API reply with a success flag and error code and description.
 */
namespace Portable.Models.API
{
    public class Response
    {
        public bool success { get; set; }
        public string errorCode { get; set; }
        public string errorDescription { get; set; }
    }
}
