/*
 * Kinds of library a signature belongs to; zero means unknown.
 */
namespace EvreNor
{
    public enum LibrarySignatureType
    {
        Unknown = 0,
        Implant = 1,
        Attachment = 2,
        GenericLibrary = 3,
        LibraryPartInfo = 4,
    }
}
