namespace Solmevel
{
    /// <summary>
    /// Used for enqueue of grouped objects in a (single/double) linked list.
    /// </summary>
    public interface ICountGroup<T>
    {
        /// <summary>
        /// Value shared by every item in the group.
        /// </summary>
        T Key { get; }

        /// <summary>
        /// Position of the group's first item.
        /// </summary>
        int Start { get; }

        /// <summary>
        /// Number of items in the group, starting at Start.
        /// </summary>
        int Count { get; }
    }
}
