/*
 * Favourite lists for library pickers: an empty base class and two subclasses, each with a
 * show-favourites-only flag and a set of names that ignores duplicates; the production-blank set
 * writes its items as Entry elements.
 */
using System.Collections.Generic;
using welnodor;

namespace ProjectFileXML
{
    [GenerateXmlSerializerInclude]
    public class LibraryFavourites 
    {
    }

    [GenerateXmlSerializerInclude]
    public class ImplantLibraryFavourites : LibraryFavourites
    {
        public bool ShowFavouritesOnly = false;
        public HashSet<string> Favourites = new HashSet<string>();
    }

    [GenerateXmlSerializerInclude]
    public class ProductionBlankLibraryFavourites : LibraryFavourites
    {
        public bool ShowFavouritesOnly = false;

        [System.Xml.Serialization.XmlArrayItem("Entry")]
        public HashSet<string> Favourites = new HashSet<string>();
    }
}
