/*
 * Holds a chosen OrthoGapMode, a gap size, a flag for whether the user set that size, and an
 * automatic gap size kept beside it. The public constructor sets three values and leaves
 * AutomaticGapSize at 0. The protected copy constructor, which the language uses for
 * with-expressions, copies all four. ToString and PrintMembers replace the record's generated
 * text, though the output follows the same pattern.
 */
using System.Text;
using System.Text.Json.Serialization;
using DentalConfig;
using DentalConfig.JsonSerialization;

namespace EvreNor.SyriBex.Model
{
    [Serializable]
    public record GapModeSettings
    {
        protected GapModeSettings(
            GapModeSettings original)
        {
            this.SelectedMode = original.SelectedMode;
            GapSize = original.GapSize;
            AutomaticGapSize = original.AutomaticGapSize;
            IsGapSizeSetByUser = original.IsGapSizeSetByUser;
        }

        public GapModeSettings(
            OrthoGapMode SelectedMode,
            double GapSize,
            bool IsGapSizeSetByUser)
        {
            this.SelectedMode = SelectedMode;
            this.GapSize = GapSize;
            this.IsGapSizeSetByUser = IsGapSizeSetByUser;
        }

        public OrthoGapMode SelectedMode { get; set; }
        public double GapSize { get; set; }
        /// <summary>
        /// Serializers that honor NonSerialized skip this backing field, so after such a round trip
        /// the value comes back as 0.
        /// </summary>
        [field: NonSerialized]
        public double AutomaticGapSize { get; set; }
        public bool IsGapSizeSetByUser { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(nameof(GapModeSettings)).Append(" { ");
            if (PrintMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');
            return sb.ToString();
        }
        
        /// <summary>
        /// Each number is printed with the current culture, so a GapSize of 0.5 appears as 0.5 or
        /// 0,5. Returning true makes ToString add a space before the closing brace.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("SelectedMode = ");
            builder.Append(SelectedMode.ToString());
            builder.Append(", GapSize = ");
            builder.Append(GapSize.ToString());
            builder.Append(", AutomaticGapSize = ");
            builder.Append(AutomaticGapSize.ToString());
            builder.Append(", IsGapSizeSetByUser = ");
            builder.Append(IsGapSizeSetByUser.ToString());
            return true;
        }
    }
}
