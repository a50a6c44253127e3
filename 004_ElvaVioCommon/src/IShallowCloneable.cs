namespace ElvaVio.Common
{
    /// <summary>
    /// This interface represents a class that can shallow clone itself.
    /// </summary>
    /// <typeparam name="T">The type to return</typeparam>
    public interface IShallowCloneable<out T>
    {
        /// <summary>
        /// Returns a shallow clone of the current instance.
        /// </summary>
        /// <returns>a shallow clone</returns>
        T ShallowClone();
    }
}
