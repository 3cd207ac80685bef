/*
 * Compares two implant configurations for interchangeability without a reference coordinate system
 * transformation. It also searches an implant library for the first implant matching a
 * compatibility ID or implant ID, and records the outcome of one or many such searches in a
 * ValidateResult for the entry being validated.
 */
using DentalConfig.GenericLibrary;
using System.Collections.Generic;

namespace EvreNor.LibraryServices
{
    public interface IImplantLibraryCompatibilityService
    {
        IImplantLibraryInterchangeabilityValue<ImplantConfig> AreLibrariesInterchangeableWithoutReferenceCoordinateSystemTransformation(ImplantConfig left, ImplantConfig right);
        /// <summary>
        /// The out flag reports whether the given string was taken as a compatibility ID rather
        /// than as an implant ID.
        /// </summary>
        ImplantConfig FindFirstCompatibleImplant(IGenericLibrary<ImplantConfig> implantLibrary, string compatiblityIDOrImplantID, out bool isCompatibilityID);
        void LookForCompatibilityInLibraryFolderAndUpdateValidateResult(IGenericLibrary<ImplantConfig> implantLibrary, string compatiblityIDOrImplantID, object libraryEntryBeingValidated, ValidateResult validateResult);
        void LookForCompatibilitiesInLibraryFolderAndUpdateValidateResult(IGenericLibrary<ImplantConfig> implantLibrary, IEnumerable<string> compatiblityIDsOrImplantIDs, object libraryEntryBeingValidated, ValidateResult validateResult);
    }

    /// <summary>
    /// Holds the two compared libraries; TLibrary must be a reference type.
    /// </summary>
    public interface IImplantLibraryInterchangeabilityValue<TLibrary> where TLibrary : class
    {
        TLibrary Left { get; }
        TLibrary Right { get; }
    }
}
