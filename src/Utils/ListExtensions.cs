using System.Collections.Generic;
using System.Linq;

namespace EvreNor.Utils
{
    public static class ListExtensions
    {
        /// <summary>
        /// Returns each value that occurs more than once, listed once in order of first appearance,
        /// using the type's default equality.
        /// </summary>
        public static List<T> GetDuplicates<T>(this List<T> list)
        {
            return list.GroupBy(element => element) // Group elements by their value (Select the element itself as the key)
                       .Where(group => group.Count() > 1) // Filter groups that have more than one element
                       .Select(group => group.Key) // Select the duplicated element (the key of the group)
                       .ToList(); // Convert to List
        }
    }
}
