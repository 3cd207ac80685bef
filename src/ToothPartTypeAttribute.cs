/*
 * Marks a property with a tooth part type, readable later through the ToothPartType getter.
 */
using System;
using DentalConfig.GenericLibrary;

namespace EvreNor {
	[AttributeUsage(AttributeTargets.Property)]
	public class ToothPartTypeAttribute:ViewerObjectAttribute {
		/// <summary>
		/// Casting null to string selects the base constructor overload taking a string.
		/// </summary>
		public ToothPartTypeAttribute(ToothPartType tpt):base((string)null) {
      ToothPartType=tpt;
    }

		public ToothPartType ToothPartType{get;}

	}
}
