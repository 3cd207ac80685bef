/*
 * Looks up a string that may be a compatibility ID or an implant ID. It reports the lookups for
 * one or many such strings into a library entry's validation result.
 */
using System.Collections.Generic;
using DentalConfig.GenericLibrary;
using EvreNor.ImplantLibraryUtility;
using welnodor;

namespace EvreNor.LibraryServices
{
	/// <summary>
	/// <see cref="InstallerForExternalComponentServices{T}"/>
	/// </summary>
	public interface IImplantLibraryCompatibilityService
	{
		/// <summary>
		/// The out flag reports which kind of ID the string turned out to be.
		/// </summary>
		ImplantConfig FindFirstCompatibleImplant(string compatiblityIDOrImplantID, out bool isCompatibilityID);

		void LookForCompatibilityInLibraryFolderAndUpdateValidateResult
		(
			string compatiblityIDOrImplantID,
			object libraryEntryBeingValidated,
			DentalConfig.GenericLibrary.ValidateResult validateResult
		);

		void LookForCompatibilitiesInLibraryFolderAndUpdateValidateResult
		(
			IEnumerable<string> compatiblityIDsOrImplantIDs,
			object libraryEntryBeingValidated,
			DentalConfig.GenericLibrary.ValidateResult validateResult
		);
	}
}
