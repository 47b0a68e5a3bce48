/*
 * Exposes an object-typed identifier that distinguishes one instance.
 */
namespace Base
{
    public interface IUniqueObject
    {
        //所得唯一内存id
        object UniqueId { get; }
    }
}
