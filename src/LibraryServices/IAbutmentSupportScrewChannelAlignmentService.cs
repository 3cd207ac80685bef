using DentalBaseDotNet;

namespace EvreNor.LibraryServices
{
    /// <summary>
    /// Only NonEngaging and Engaging state a conicality value. NonRotating states none.
    /// </summary>
    public enum ConnectionGeometryType
    {
        /// <summary>Here: Conicality = 1.0</summary>
        NonEngaging = 0,
        /// <summary>Here: Conicality = 0.0</summary>
        Engaging = 1,
        NonRotating = 2,
    }

    public interface IAbutmentSupportScrewChannelAlignmentService
    {
        /// <summary>
        /// The other members take the data returned here, so it is generated first.
        /// </summary>
        AbutmentSupportScrewChannelAlignmentData GenerateAlignmentData(ToothPart abutmentSupport, Vec3 localScrewChannelDirection, ImplantConfig implantConfig);
        bool IsAlignmentRequired(AbutmentSupportScrewChannelAlignmentData data);

        /// <summary>
        /// When inLibraryCoordinates is true, the returned direction is in library coordinates.
        /// </summary>
        Vec3 ComputeScrewChannelDirectionContainedInAlignmentPlane(AbutmentSupportScrewChannelAlignmentData data, bool inLibraryCoordinates);

        /// <summary>
        /// Returns identity if IsAlignmentRequired(data) is false. Otherwise, the returned transformation is a composition of <br />
        /// 1. ViewerObject.TransformationAppliedForManualLateralAngleRestriction with originOfRotation = AbutmentConnectionPoint and axisOfRotation = data.InAbutmentSupport.AlignmentRotationAxis), <br />
        /// 2. ViewerObject.TransformationAppliedForManualHingeRestriction with originOfRotation = AbutmentConnectionPoint and axisOfRotation = data.InAbutmentSupport.AlignmentHingeDirection
        /// </summary>
        Matrix4 ComputeAlignmentTransformationForAbutmentSupport(AbutmentSupportScrewChannelAlignmentData data);
    }
}
