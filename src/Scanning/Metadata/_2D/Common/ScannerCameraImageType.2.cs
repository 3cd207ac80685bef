/*
 * Defines a closed set of camera image types, each with an ID and a translated display name. The
 * private constructor means only the three static instances exist. Equals is not overridden, so
 * comparisons are by reference.
 */
using System.Collections.Generic;
using DentalConfig;

namespace EvreNor.Scanning.Metadata._2D.Common
{
	/// <summary>Type of image made by a scanner's camera.</summary>
	public class ScannerCameraImageType
	{
		/// <summary>Color image.</summary>
		public static readonly ScannerCameraImageType Color =
			new ScannerCameraImageType("Color", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageType.Color"]);

		/// <summary>Near-infrared image.</summary>
		public static readonly ScannerCameraImageType NearInfrared =
			new ScannerCameraImageType("NearInfrared", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageType.NearInfrared"]);

		/// <summary>Unspecified image type (when no particular image type is requested implicitly).</summary>
		public static readonly ScannerCameraImageType NoneImageType =
			new ScannerCameraImageType("NoneImageType", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageType.NoneImageType"]);

		/// <summary>
		/// Static fields initialize in textual order, so the three instances already exist when
		/// this list is built, with NoneImageType first.
		/// </summary>
		public static IReadOnlyList<ScannerCameraImageType> AllImageTypes =
			new List<ScannerCameraImageType> { NoneImageType, Color, NearInfrared };

		public string ID { get; }
		public string FriendlyName { get; }

		private ScannerCameraImageType(string id, string friendlyName)
		{
			ID = id;
			FriendlyName = friendlyName;
		}

		/// <summary>
		/// Returns the untranslated ID; FriendlyName holds the display text.
		/// </summary>
		public override string ToString()
		{
			return ID;
		}
	}
}
