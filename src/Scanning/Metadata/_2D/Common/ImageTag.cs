/*
 * Represents an image tag as an optional ID with a display name. A shared Any tag has a null ID
 * and takes its name from the translation table when the type is first used.
 */
#nullable enable

using DentalConfig;

using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public class ImageTag
    {
        public string? ID { get; }
        public string FriendlyName { get; }
        /// <summary>
        /// This is a reference comparison with the single Any instance, because no == operator is
        /// defined here.
        /// </summary>
        public bool IsAny => this == Any;

        public ImageTag(string? id, string friendlyName)
        {
            ID = id;
            FriendlyName = friendlyName;
        }

        public override bool Equals(object? obj)
        {
            // FriendlyName takes no part, so two tags with the same ID but different names are
            // equal.
            return (obj is ImageTag imageTag) &&
                   ID == imageTag.ID &&
                   IsAny == imageTag.IsAny;
        }

        public override int GetHashCode()
        {
            // The hash combines the same two values that Equals compares, so equal tags hash
            // alike.
            int hashCode = 1517423741;
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(ID);
            hashCode = hashCode * -1521134295 + IsAny.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Any prints as the word any, and other tags print their ID.
            return Equals(Any) ? "any" : ID!;
        }

        public static readonly ImageTag Any = new ImageTag(null, ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.Any"]);
    }
}
