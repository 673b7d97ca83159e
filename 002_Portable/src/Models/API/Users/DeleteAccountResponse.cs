/*
 * A Response whose only added field is a requestId string.
 */
namespace Portable.Models.API.Users
{
    class DeleteAccountResponse : Response
    {
        public string requestId { get; set; }
    }
}
