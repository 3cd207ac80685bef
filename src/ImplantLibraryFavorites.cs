/*
 * Hands out one lazily created favorites store for implant library entries, and supplies
 * ImplantLibraryFavourites.xml as the file name for the LibraryFavorites base class.
 */
namespace EvreNor;

public class ImplantLibraryFavorites : LibraryFavorites<ProjectFileXML.ImplantLibraryFavourites>
{
    private static ImplantLibraryFavorites _instance;

    public static ImplantLibraryFavorites Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ImplantLibraryFavorites();
            }

            return _instance;
        }
    }

    protected override string FileName => "ImplantLibraryFavourites.xml";

    private ImplantLibraryFavorites() : base()
    {
    }
}
