namespace EvreNor.Services;

/// <summary>
/// Provides access to metadata related to the estimated forward axis that can be stored with <see cref="ToothPart"/> objects.
/// </summary>
public interface IEstimatedForwardAxisMetaDataService
{
    /// <summary>
    /// Saves meta data related to the estimated forward axis of a tooth part.
    /// </summary>
    /// <param name="estimatedAxes">Contains the estimated forward axis and the respective occlusal plane</param>
    /// <param name="toothPartForStorage">The Tooth Part to save the meta data to</param>
    void Save(EstimatedAxesMetaData estimatedAxes, ToothPart toothPartForStorage);
    
    /// <summary>
    /// Load meta data stored with a tooth part. When no data can be
    /// found, a new data object with default values will be returned.
    /// </summary>
    /// <param name="toothPartForStorage">Tooth Part Data to load data from</param>
    /// <returns>An EstimatedAxesMetaData object retrieved from the tooth part.</returns>
    EstimatedAxesMetaData Load(ToothPart toothPartForStorage);
}
