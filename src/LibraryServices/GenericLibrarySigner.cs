using System.Xml;

namespace EvreNor.LibraryServices;

/// <summary>
/// Reads which implant library type a library file holds (from its XML: the LibraryType of an implant or generic library).
/// </summary>
public static partial class GenericLibrarySigner
{
    /// <summary>
    /// Null when the file is no implant library file or names no known library type.
    /// </summary>
    public static ImplantLibraryType? GetImplantLibraryTypeFromFile(string fullfilename)
    {
        if (string.IsNullOrWhiteSpace(fullfilename) || !File.Exists(fullfilename))
            return null;
        try
        {
            var type = LibraryTesterTools.DetermineLibraryTypeOfXmlFile(fullfilename, out var subType, new LibraryTesterTools.Settings());
            if (type == typeof(ImplantLibraryEntry) && subType is ImplantLibraryType libraryType)
                return libraryType;
            if (type == typeof(ImplantLibraryEntry))
                return ImplantLibraryType.CADProsthetic;
        }
        catch (Exception e) when (e is XmlException || e is IOException || e is InvalidOperationException)
        {
            System.Diagnostics.Trace.WriteLine("Error: library type of " + fullfilename + " could not be read. " + e.Message);
        }
        return null;
    }
}
