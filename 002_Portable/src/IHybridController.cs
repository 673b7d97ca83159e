/*
 * Names a controller; UsersController answers with the constant "Users".
 */
namespace Portable
{
    public interface IHybridController
    {
        string ControllerName { get; }
    }

}
