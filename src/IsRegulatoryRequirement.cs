using System;

namespace EvreNor
{
	//----------------------------------------------------------------------------
	// Attributes to label constants in conditional compilation depending on the target market
	//----------------------------------------------------------------------------

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class IsRegulatoryRequirement : Attribute
	{
		/// <summary>
		/// Target market this field is a regulatory requirement for; the attribute may be repeated
		/// to cover several markets.
		/// </summary>
		public readonly string Market;

		public IsRegulatoryRequirement(string market)
		{
			Market = market;
		}
	}
}
