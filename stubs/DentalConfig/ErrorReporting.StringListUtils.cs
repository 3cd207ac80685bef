// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ErrorReporting+StringListUtils.
using System.Text.RegularExpressions;

namespace DentalConfig;

public partial class ErrorReporting
{
    public partial class StringListUtils
    {
        // forbiddenPattern matches the characters an entry must not hold. Entries holding any are taken out of the list;
        // notFound maps each of them to the entry with those characters removed (a suggestion, empty when nothing is left).
        public static int WhitelistFilter(ref List<string> list, Regex forbiddenPattern, out Dictionary<string, string> notFound)
        {
            notFound = new Dictionary<string, string>();
            if (list == null || forbiddenPattern == null)
                return 0;
            var kept = new List<string>(list.Count);
            foreach (var entry in list)
            {
                if (entry != null && forbiddenPattern.IsMatch(entry))
                    notFound[entry] = forbiddenPattern.Replace(entry, string.Empty);
                else
                    kept.Add(entry);
            }
            var removed = list.Count - kept.Count;
            if (removed > 0)
                list = kept;
            return removed;
        }
    }
}
