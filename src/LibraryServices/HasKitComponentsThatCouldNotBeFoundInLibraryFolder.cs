/*
 * Inconsistency carrying the identifiers of kit components that the library identifier service
 * could not find in the library folder.
 */
using System.Collections.Generic;

using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class HasKitComponentsThatCouldNotBeFoundInLibraryFolder : ProtocolStepsInconsistencyBase<string>
    {
        public HasKitComponentsThatCouldNotBeFoundInLibraryFolder(List<string> itemsOfInterest) : base(itemsOfInterest)
        {
        }
    }
}
