using DentalBaseDotNet;
using System;

namespace EvreNor.SmileDesign.Helpers
{
	// Named HelperColors, not Color: as Color this unused helper hid System.Drawing.Color from every file of this namespace.
	class HelperColors
	{
		protected static double currentColor;
		public static ColorHSL NextColor(double saturation = 1, double lightness = 0.5)
		{
			// Zero marks the first call; a random starting hue is then chosen.
			if(currentColor == 0)
			{
				currentColor = new Random().NextDouble();
			}
			ColorHSL retVal=new ColorHSL(currentColor, saturation, lightness);
			// Adding 1 minus the inverse golden ratio and wrapping with % 1 keeps hues in [0,1)
			// and spread apart.
			currentColor = (currentColor + 0.38196601125010515180419623655414) % 1;
			return retVal;
		}
	}
}
