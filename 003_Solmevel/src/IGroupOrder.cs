using System.Collections.Generic;
namespace Solmevel
{
    /// <summary>
    /// With the use of the Where clause, we can group items, or forward items to a specific Order method.
    /// </summary>
    public interface IGroupOrder<Tkey, Tsource> : System.Collections.Generic.IEnumerable<Tsource>
    {
        /// <summary>
        /// The Key, or the unique identifier of the set.
        /// </summary>
        Tkey Key { get; }

        /// <summary>
        /// e.g. the beginning of the set.
        /// </summary>
        int Start { get; }
    }
}
