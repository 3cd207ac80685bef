/*
 * Checks whether an identifier exists in the library folder, looks it up, and writes the search
 * outcome for one or many identifiers into a ValidateResult. Checks and lookups come in a
 * Type-taking and a generic form, while the validation helpers are generic only.
 */
using System.Collections.Generic;
using welnodor;
using DentalConfig;
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices
{
	/// <summary>
	/// Some libraries allow users to specify not file names but identifiers of entries
	/// in other libraries.
	/// </summary>
	public interface ILibraryIdentifierService
	{
		OpResult        CanBeFoundInLibraryFolder (System.Type libraryType, string identifier);
		OpResult        CanBeFoundInLibraryFolder<T> (string identifier) where T : class;

		/// <summary>
		/// The non-generic lookup returns the entry as object, so callers must cast it; the generic
		/// form returns it already typed.
		/// </summary>
		OpResult<object>    FindInLibraryFolder          (System.Type libraryType, string identifier);
		OpResult<T>         FindInLibraryFolder<T> (string identifier) where T : class;

		void LookForIdentifierInLibraryFolderAndUpdateValidateResult<T>
		(
			string identifier,
			object libraryEntry,
			DentalConfig.GenericLibrary.ValidateResult validateResult
		) where T : class;

		void LookForIdentifiersInLibraryFolderAndUpdateValidateResult<T>
		(
			IEnumerable<string> identifiers,
			object libraryEntry,
			DentalConfig.GenericLibrary.ValidateResult validateResult
		) where T : class;
	}
}
