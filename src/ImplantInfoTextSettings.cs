using System;
using System.Drawing;
using DentalBaseDotNet;
namespace EvreNor
{
	[Serializable]
	public struct ImplantInfoTextSettings
	{
		/// <summary>
		/// Color for the text.
		/// </summary>
		public Color Color;
		/// <summary>
		/// Font size in meters.
		/// </summary>
		public double FontSize;
		/// <summary>
		/// Vector pointing from the position of the implant to the position of the implant tips.
		/// </summary>
		public Vec3 Offset;
		/// <summary>
		/// The offset is a vector, not a point; it stays relative to the implant position, so the
		/// label follows the implant when it moves.
		/// </summary>
		public ImplantInfoTextSettings(Color c, double fontSize, Vec3 off )
		{
			this.Color = c;
			this.FontSize = fontSize;
			this.Offset = off;
		}
	}
}
