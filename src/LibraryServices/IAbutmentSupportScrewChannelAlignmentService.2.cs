/*
 * Builds alignment data for an abutment support from a local screw channel direction and an
 * implant config. The other calls take that data to test whether alignment is needed and to
 * compute a direction or a transform.
 */
using DentalBaseDotNet;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.LibraryServices
{
	public interface IAbutmentSupportScrewChannelAlignmentService
	{
		AbutmentSupportScrewChannelAlignmentData GenerateAlignmentData
		(
			ToothPart abutmentSupport,
			Vec3 localScrewChannelDirection,
			ImplantConfig implantConfig
		);

		bool IsAlignmentRequired(AbutmentSupportScrewChannelAlignmentData data);

		Vec3 ComputeScrewChannelDirectionContainedInAlignmentPlane(AbutmentSupportScrewChannelAlignmentData data, bool inLibraryCoordinates);

		Matrix4 ComputeAlignmentTransformationForAbutmentSupport(AbutmentSupportScrewChannelAlignmentData data);
	}
}
