/*
 * Searches the library folder for an entry by type and identifier, through a Type argument or a
 * generic overload. The CanBeFound methods return only an OpResult, and the Find methods also
 * carry the found object. The LookFor methods write the outcome for one or many identifiers into a
 * ValidateResult.
 */
using DentalConfig;
using DentalConfig.GenericLibrary;
using System;
using System.Collections.Generic;

namespace EvreNor.LibraryServices
{
    public interface ILibraryIdentifierService
    {
        OpResult CanBeFoundInLibraryFolder(Type libraryType, string identifier);
        OpResult CanBeFoundInLibraryFolder<T>(string identifier) where T : class;
        OpResult<object> FindInLibraryFolder(Type libraryType, string identifier);
        OpResult<T> FindInLibraryFolder<T>(string identifier) where T : class;
        void LookForIdentifierInLibraryFolderAndUpdateValidateResult<T>(string identifier, object libraryEntry, ValidateResult validateResult) where T : class;
        void LookForIdentifiersInLibraryFolderAndUpdateValidateResult<T>(IEnumerable<string> identifiers, object libraryEntry, ValidateResult validateResult) where T : class;
    }
}
