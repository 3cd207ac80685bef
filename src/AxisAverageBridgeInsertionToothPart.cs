/*
 * A marker tooth part whose colour is taken from its tooth's bridge insertion axis info;
 * TryGetColor returns false, leaving the colour untouched, when the tooth or axis info is missing.
 */
using System;
using DentalBaseDotNet;

namespace EvreNor
{
    [Serializable]
    public class AxisAverageBridgeInsertionToothPart : ToothPart
    {
        public AxisAverageBridgeInsertionToothPart(Scene scene)
            : base(ToothPartType.Marker_AxisAverageBridgeInsertion, scene)
        {
        }

		public override bool TryGetColor(ref System.Drawing.Color c)
		{
			if (this.Tooth != null)
			{
				AxisInfo ai = this.Tooth.BridgeInsertionInfo;
				if (ai != null)
				{
					c = (System.Drawing.Color)ai.DetermineAxisColor(this.Tooth);
					return true;
				}
			}

			return false;
		}


	}
}
