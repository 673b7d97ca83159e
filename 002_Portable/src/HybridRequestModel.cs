/*
 * Generic request holding a decoded payload and a JavaScript callback name.
 */
namespace Portable
{
    public class HybridRequestModel<T>
    {
        public T Data { get; set; }
        public string Callback { get; set; }
    }
}
