/*
 * Generic contract returning a deep copy; the covariant out T allows assignment to wider types.
 */
namespace ElvaVio.Common
{
    public interface IDeepCloneable<out T>
    {
        T DeepClone();
    }
}
