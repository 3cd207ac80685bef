using DentalBaseDotNet;
using System;

namespace EvreNor.SmileDesign.Helpers
{
	/// <summary>
	/// File-local, so that Color in the other files of this namespace stays System.Drawing.Color.
	/// </summary>
	file class Color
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
