/*
 * Reuses HTTP status numbers; controllers send Error (500) or BadGateway (502) on failure.
 */
namespace Portable
{
    public enum ResultCode
    {
        OK = 200,
        NoContent = 204,
        Error = 500,
        BadGateway = 502
    }
}
