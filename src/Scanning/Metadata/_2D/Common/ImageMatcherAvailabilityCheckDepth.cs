namespace EvreNor.Scanning.Metadata._2D.Common;

/// <summary>
/// Enumerates levels of checking the availability of data consumed by an ImageMatcherModule.
/// When checking for availability, the file I/O rights are checked, but because of the sheer
/// breadth of checks there was a need to offer selection of the file access check levels.
/// </summary>
public enum ImageMatcherAvailabilityCheckDepth
{
    /// <summary>
    /// Checks if the proper XML files exist. As expected, this is the least expensive check.
    /// </summary>
    CheckMetadataExistence,

    /// <summary>
    /// Stricter than CheckMetadataExistence: the metadata must also be readable, which costs more
    /// file access.
    /// </summary>
    CheckMetadataReadability
}
