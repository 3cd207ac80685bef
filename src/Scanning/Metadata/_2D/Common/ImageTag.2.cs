/*
 * Pairs an identifier with a display name, and provides a shared Any tag with a null ID and a
 * translated name. Equality compares the ID and whether each side is that exact Any instance.
 */
using DentalConfig;
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.Common
{
	public class ImageTag
	{
		public static readonly ImageTag Any = new ImageTag(null, ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.Any"]);

		public string ID { get; }

		public string FriendlyName { get; }

		/// <summary>
		/// Tests reference identity, so a separately built tag with a null ID is not Any and does
		/// not equal it.
		/// </summary>
		public bool IsAny => this == Any;

		public ImageTag(string id, string friendlyName)
		{
			ID = id;
			FriendlyName = friendlyName;
		}

		public override bool Equals(object obj)
		{
			if (obj is ImageTag imageTag)
			{
				return ID == imageTag.ID && IsAny == imageTag.IsAny;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// ReSharper disable NonReadonlyMemberInGetHashCode
			return (unchecked(1517423741 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(ID)) * -1521134295 + IsAny.GetHashCode();
			// ReSharper restore NonReadonlyMemberInGetHashCode
		}

		public override string ToString()
		{
			if (!Equals(Any))
			{
				return ID;
			}

			return "any";
		}
	}
}
