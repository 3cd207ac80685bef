using DentalBaseDotNet;

namespace EvreNor.Services;

/// <summary>
/// Provides access to metadata that can be stored with <see cref="ToothPart"/> objects.
/// </summary>
public interface IDenturePlacementCoordinatesMetaDataService
{
    /// <summary>
    /// Stores placement data with the tooth part. Load reads it back and RemoveMetaData deletes it.
    /// </summary>
    void Save(ToothPart toothPartForStorage, Vec3 incisalPoint, CPlane occPlane, CPlane medianPlane, string articulatorFolderName);
    DenturePlacementCoordinatesMetaData Load(ToothPart toothPartForStorage);
    void RemoveMetaData(ToothPart toothPartForStorage);
}
