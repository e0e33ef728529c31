/*
 * Single Update method for objects that refresh on request.
 */
namespace Interfaces.UI.Interfaces
{
    public interface IUpdatable
    {
        void Update();
    }
}
