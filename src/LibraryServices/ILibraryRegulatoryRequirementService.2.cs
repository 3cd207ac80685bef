using System.Collections.Generic;
using EvreNor.ImplantLibraryUtility;
using welnodor;

namespace EvreNor.LibraryServices
{
	/// <summary>
	/// Some library entries are not allowed in some markets.
	/// </summary>
	public interface ILibraryRegulatoryRequirementService
	{
		/// <summary>
		/// Lists the markets that matter for the given property of the entry, for regulatory
		/// checks.
		/// </summary>
		IEnumerable<string> GetRelevantMarkets(ImplantConfig implantConfig, string propertyName);
	}
}
