using System.Collections.Generic;
using System.Linq;

namespace prirenix.Common.Utilities
{
    /// <summary>
    /// Helpers for lists and other sequences.
    /// </summary>
    public static class ListUtilities
    {
        /// <summary>
        /// Returns whether the sequence is null or holds no item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }
    }
}
