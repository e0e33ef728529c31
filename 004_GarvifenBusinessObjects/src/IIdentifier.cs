/*
 * Exposes an Id of type T; covariant out T lets an IIdentifier<string> be used as an
 * IIdentifier<object>.
 */
namespace Garvifen.BusinessObjects
{
    public interface IIdentifier<out T>
    {
        T Id { get; }
    }
}
