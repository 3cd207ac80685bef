using DentalBaseDotNet;

namespace EvreNor.LibraryServices;

/// <summary>
/// Builds TiBase single library parts from a source tooth part. GetGenerationSourceToothPartType
/// and GetGenerationSourceFilename identify that source, and ExtractGenerationData supplies the
/// data passed to both Generate methods. The two Generate methods differ in where the screw channel
/// direction comes from: the default one uses the hexagon hole direction held in data, the other
/// takes an explicit direction in local coordinates.
/// </summary>
public interface ITiBaseLibraryPartGenerationService
{
    /// <summary>
    /// True if one of the TiBase abutments will be generated considering a screw channel with variable angulation within the 5 degrees.
    /// </summary>
    bool RepresentsTiBaseWithDynamicScrewChannelAngulation(ImplantConfig implantConfig);

    /// <summary>
    /// Returns the tooth part type of the library part which is used as the basis for the generated file.
    /// If the returned type is not appropriate to use in all cases, we might implement a more specific method
    /// </summary>
    ToothPartType GetGenerationSourceToothPartType();

    /// <summary>
    /// Returns the file name for the library part which is used as the basis for the generated file.
    /// If the returned filename is not appropriate to use in all cases, we might implement a more specific method
    /// </summary>
    string GetGenerationSourceFilename(ImplantConfig implantConfig);

    /// <summary>
    /// Extracts the necessary data to create a new library part.
    /// If a dynamic angulation, the channel on the mesh remains always with the same angulation, while the minimum thickness mesh, center line and the constraints, change.
    /// </summary>
    TiBaseLibraryPartGenerationData ExtractGenerationData(ImplantConfig implantConfig);

    /// <summary>
    /// Creates a new TiBase - Single Library Part with a screw channel hole pointing in the same direction of the hexagon. 
    /// The direction assigned to the hole is the hexagon hole direction of the data received by parameter, an information inferred from the library part.
    /// </summary>
    ToothPart GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection(ToothPart generationSourceToothPart, bool invertTriangleOrientationIfNecessary, TiBaseLibraryPartGenerationData data);

    /// <summary>
    /// Generates a new TiBase - Single Library Part using the data received by parameter. 
    /// "screwChannelDirectionInLocalCoordinates" information NOT specific of the library but all other relevant informations regarding the library are contained in the parameter "data"
    /// </summary>
    ToothPart GenerateAbutmentSupportWithScrewChannelHole(ToothPart generationSourceToothPart, Vec3 screwChannelDirectionInLocalCoordinates, TiBaseLibraryPartGenerationData data);
}
