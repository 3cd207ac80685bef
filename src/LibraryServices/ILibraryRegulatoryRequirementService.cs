/*
 * Returns the markets relevant to one named property of an implant configuration.
 */
using System.Collections.Generic;

namespace EvreNor.LibraryServices
{
    public interface ILibraryRegulatoryRequirementService
    {
        IEnumerable<string> GetRelevantMarkets(ImplantConfig implantConfig, string implantConfigPropertyName);
    }
}
