/*
 * Produces Ti-base abutment support parts from a source tooth part. It tells whether a config has
 * dynamic screw channel angulation, names the source part type and file, and extracts generation
 * data that the three Generate methods take along with the source part.
 */
using DentalBaseDotNet;
using EvreNor.ImplantLibraryUtility;

namespace EvreNor.LibraryServices
{
	public interface ITiBaseLibraryPartGenerationService
	{
		bool RepresentsTiBaseWithDynamicScrewChannelAngulation(ImplantConfig implantConfig);

		ToothPartType GetGenerationSourceToothPartType();

		string GetGenerationSourceFilename(ImplantConfig implantConfig);

		int GetScrewChannelBaseTriangleLabel();

		TiBaseLibraryPartGenerationData ExtractGenerationData(ImplantConfig implantConfig);

		ToothPart GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection
		(
			ToothPart generationSourceToothPart,
			bool invertTriangleOrientationIfNecessary,
			TiBaseLibraryPartGenerationData data
		);

		ToothPart GenerateAbutmentSupportWithScrewChannelHole
		(
			ToothPart generationSourceToothPart,
			Vec3 screwChannelDirectionInLocalCoordinates,
			TiBaseLibraryPartGenerationData data
		);

		ToothPart GenerateMinimumThicknessMeshWithoutScrewChannelBase
		(
			ToothPart generationSourceToothPart,
			double minimumThickness,
			TiBaseLibraryPartGenerationData data
		);
	}
}
