/*
 * Callback that takes a library name and a DRM file string and returns a file name string.
 */
namespace EvreNor
{
    public delegate string FindUnlockCertificateFileNameDelegate(string libraryName, string forThisDRMFile);

}
