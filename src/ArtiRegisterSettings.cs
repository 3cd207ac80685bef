using System.Xml.Serialization;
using DentalBaseDotNet;
using welnodor;

#nullable enable

namespace EvreNor
{
	/// <summary>
	/// An instance of this class is globally associated with every project that is currently open. 
	/// </summary>
	[GenerateXmlSerializerIncludeAttribute]
	[XmlRoot(ElementName = "ArtiRegisterSettings", Namespace = "http://welnodor.com/artiregister")]
	public class ArtiRegisterSettings
    {
		/// <summary>
		/// Collapse triangles until quality of triangle reaches this value, or
		/// until edge length is longer than value specified by PreCollapseFromEdgeLength.
		/// </summary>
		public double? PreCollapseFromQuality { get; set; }

		/// <summary>
		/// Collapse triangles until edge length is longer than this value, or
		/// until triangle quality is better than value specified by PreCollapseFromQuality.
		/// </summary>
		public double? PreCollapseFromEdgeLength { get; set; }

		/// <summary>
		/// Collapse triangles until quality of triangle is lower than this value, or
		/// until edge length is shorter than value specified by PreCollapseToEdgeLength.
		/// </summary>
		public double? PreCollapseToQuality { get; set; }

		/// <summary>
		/// Collapse triangles until edge length is shorter than this value, or
		/// until triangle quality is shorter than value specified by PreCollapseToQuality.
		/// </summary>
		public double? PreCollapseToEdgeLength { get; set; }

		/// <summary>
		/// A point-pair whith a pair-distance greater than this value will be ignored. (increase this value to merge bigger objects).
		/// If not set, the value will be determined automatically.
		/// Dont use the PointRegistrationRadius- and the MaxDistance-parameters at the same time - only use one of them!
		/// </summary>
		public double? MaxDistanceDefault { get; set; }

        /// <summary>
        /// The max. distance factor is multiplied with the artiregister determined scanner resolution to computed the abort threshold distance.
        /// </summary>
        public double? OverlapFactorDefault { get; set; }

		/// <summary>
		/// Defines the distance for the point registration.
		/// If not set, the value will be determined automatically.
		/// Dont use the MaxDistance- and the Overlap-parameters at the same time - only use one of them!
		/// </summary>
		public double? PointRegistrationRadius { get; set; }

		/// <summary>
		/// Null means not set; true and false are both explicit choices, so the three states have
		/// to be kept apart when reading it.
		/// </summary>
		public bool? SurfaceNormalsMayBeInverted { get; set; }
	}
}
