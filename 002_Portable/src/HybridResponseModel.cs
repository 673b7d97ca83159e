/*
 * Result code plus any payload, sent to JavaScript via ExecuteJSFunction.
 */
namespace Portable
{
    public class HybridResponseModel
    {
        public ResultCode ResultCode { get; set; }
        public object Data { get; set; }
    }
}
