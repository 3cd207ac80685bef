/*
 * Categories of library signature, where 0 stands for an unknown kind.
 */
namespace EvreNor
{
    public enum LibrarySignatureType
    {
        Unknown = 0,
        Implant = 1,
        Attachment = 2,
        GenericLibrary = 3,
        LibraryPartInfo = 4
    }
}
