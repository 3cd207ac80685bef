namespace EvreNor
{
    /// <summary>
    /// Wird benutzt von LibraryDRMCheck.
    /// forThisDRMFile sollte auch DRM-File heißen, weil der Vorgänger des Entsperrungszertifikates grundsätzlich immer
    /// ein Entsperrungscode ist.
    /// </summary>
    public delegate string FindUnlockCertificateFileNameDelegate(string libraryName, string forThisDRMFile);
}
