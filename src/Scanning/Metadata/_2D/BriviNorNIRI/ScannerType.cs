namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

/// <summary>
/// Defines all scanner types supported by the Data plugin 2D-3D association service.
/// As a rule of thumb, each scanner needs an object of this type assigned to uniquely
/// identify the processing needs for that type of scanner within the associataion proxy.
/// </summary>
public enum ScannerType
{
    /// <summary>
    /// Unknown is zero, so an unset value reads as Unknown.
    /// </summary>
    Unknown,
    BriviNorRTH,
    Angie
}
