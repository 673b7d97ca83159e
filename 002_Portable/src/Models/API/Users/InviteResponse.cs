/*
 * A Response that adds no fields of its own to the base class.
 */
namespace Portable.Models.API.Users
{
    class InviteResponse : Response
    {
    }
}
