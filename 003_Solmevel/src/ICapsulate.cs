namespace Solmevel
{
    /// <summary>
    /// Capsulates a collection of instances of particular type,
	/// to be manipulated through an indexer and built-in loop members.
    /// </summary>
    public interface ICapsulate<T> where T : class
    {
		/// <summary>
		/// Integer indicating the position of the last item contained in this instance.
		/// </summary>
        int Index { get; }

        /// <summary>
        /// The item this instance holds; the rest of the chain is reached through Previous.
        /// </summary>
        T CurrentItem { get; }

		/// <summary>
		/// Returns the previous instance, or null if the last is the first.
		/// The second after & third... instances are hidden in it.
		/// </summary>
        ICapsulate<T> Previous { get; }

		/// <summary>
		/// Returns true if we are at the last instance, otherwise false.
		/// </summary>
        bool IsLast { get; }

		/// <summary>
		/// Indexes all items; starts with the last in collection.
		/// </summary>
		/// <param name="pre">preceding</param>
		T this[uint pre] { get; }
    }
}
