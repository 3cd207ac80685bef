using DentalBaseDotNet;

namespace EvreNor.LibraryServices
{
    public interface ILibraryMeshService
    {
        void InitOrResetTransformationAppliedToLibraryPartSinceLoaded(ViewerObject libraryPart);
        /// <summary>
        /// Returns null when no transformation is recorded for the part. The Init method above
        /// starts or restarts that record.
        /// </summary>
        Matrix4? GetTransformationAppliedToLibraryPartSinceLoaded(ViewerObject libraryPart);
        ViewerObject CloseConnectionGeometryWithoutScrewChannelHole(ToothPart connectionGeometryWithoutScrewChannelHole);
        /// <summary>
        /// Because of params, a call with no parts is allowed and has nothing to check.
        /// </summary>
        void EnsurePartsAreAlignedWithSupportWhereNeeded(params ToothPart[] partsToCheck);
        /// <summary>Will not update LibraryPart.IsFromLibrary - in theory it could be implemented, but someone else (Unsafe...OrMakeEditable) will most probably mess it up, therefore no reason to update it here</summary>
        bool? VerifyThatToothPartBelongsToLibrary(ToothPart partToCheck, ImplantConfig implantConfig);
    }
}
