/*
 * Picks the display name for the current application language from localized strings, falling back
 * to a translation lookup of the default name when none matches.
 */
using System;
using DentalConfig;
using DentalBaseDotNet;

namespace EvreNor
{
    public static class ModelLibraryLocalizedStringExtensions
    {
        public static string GetLocalization(this ModelLibraryLocalizedString[] names, string defaultname)
        {
            if(names!=null)
            {
                foreach (var ns in names)
                {
                    // The first entry without a language or matching the configured language id,
                    // ignoring case, wins, so array order decides.
                    if (ns.Language == null || ns.Language.Equals(Config.ApplicationSettings.LanguageId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (ns.Name == null) return null;
                        return ns.Name.Trim();
                    }
                }
            }

            if (defaultname == null) return null;
            return ConfigBase.Translation[defaultname.Trim()];
        }
    }
}
