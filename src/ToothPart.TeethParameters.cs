using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalBaseDotNet;

namespace EvreNor {
	///<summary>Used for an individual tooth in Block out.  Block out consists of up to 4 parts per tooth.  Each part has a rectangular top with a diagonal path forming the bottom.  The tooth must be supported by the restoration.  So the block out must extend to cover the entire crown even if it means extending up through multiple open spaces(diastema)</summary>
	public partial class ToothPart:ViewerObject {
		///<summary>Returns a single shared value of the provided parameter across all teeth in this part, or the defaultValue if the teeth differ, the shared value is NaN, or there are no teeth.</summary>
		private double GetCommonParamFromTeeth(ConstructionParam parameter,double defaultValue){
			// First throws on an empty sequence, so no teeth must return early.
			if(!Teeth.Any()) {
				return defaultValue;
			}
			// This query is deferred, so First and Any each evaluate it again.
			IEnumerable<double> paramValues=Teeth.Select((Tooth tooth) => tooth.GetConstructionParam(parameter,false));
			double teethParamValue=paramValues.First();
			// NaN compares unequal to everything, so a NaN in any tooth counts as differing.
			bool differingParamValue = Double.IsNaN(teethParamValue) || paramValues.Any((double p) => p!=teethParamValue);
			if(differingParamValue) {
				return defaultValue;
			}
			return teethParamValue;
		}

		///<summary>Uses the first tooth in Teeth that has this parameter set.  NaN returns null, a negative value returns false, zero returns defaultValue, and a positive value returns true.  If no tooth has it set, defaultValue is returned.</summary>
		public bool? GetCombinedNullableParameterForAllTeeth(ConstructionParam param,bool? defaultValue){
			// The first tooth with the value set decides the result. Zero still stops the search
			// and returns defaultValue without checking later teeth.
			foreach(Tooth tooth in Teeth){
				double? teethAnswer=tooth.GetConstructionParamIfSet(param,false);
				if(teethAnswer != null){
					if(Double.IsNaN((double)teethAnswer)){
						return null;
					}
					if((double)teethAnswer < 0d){
						return false;
					}
					if((double)teethAnswer == 0d){
						return defaultValue;
					}
					if((double)teethAnswer >0d ){//Has to be true
						return true;
					}
				}
			}
			return defaultValue;
		}
	}
}
