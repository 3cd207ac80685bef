/*
 * JSON-mapped data classes for smile design control positions, with each property's key set by
 * JsonProperty. Controls.CloneDeep copies the top-level object and then replaces both nested info
 * objects with their own copies, so editing the clone does not change the original. The nested
 * info classes hold only doubles, which is why a memberwise copy fully copies them.
 */
using DentalBaseDotNet;
using EvreNor.SmileDesign.Controls;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Forms;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable]
    public class Controls
    {
        [JsonProperty("interCanineLineInfo")]
        public InterCanineLineInfo InterCanineLineInfo { get; set; }

        [JsonProperty("midlineInfo")]
        public MidlineInfo MidlineInfo { get; set; }

        [JsonProperty("interSmileEdgesWidth")]
        public double InterSmileEdgesWidth { get; set; }

        /// <summary>
        /// Both nested infos must be set, because a null one makes this call throw.
        /// </summary>
        public Controls CloneDeep()
        {
            var clone = (Controls)this.MemberwiseClone();
            clone.InterCanineLineInfo = this.InterCanineLineInfo.CloneDeep();
            clone.MidlineInfo = this.MidlineInfo.CloneDeep();
            return clone;
        }
    }

    [Serializable]
    public class InterCanineLineInfo
    {
        [JsonProperty("upperPositionY")]
        public double UpperPositionY { get; set; }

        [JsonProperty("lowerPositionY")]
        public double LowerPositionY { get; set; }

        public InterCanineLineInfo CloneDeep()
        {
            return (InterCanineLineInfo)MemberwiseClone();
        }
    }

    [Serializable]
    public class MidlineInfo
    {
        [JsonProperty("upperPositionY")]
        public double UpperPositionY { get; set; }

        [JsonProperty("lowerPositionY")]
        public double LowerPositionY { get; set; }

        public MidlineInfo CloneDeep()
        {
            return (MidlineInfo)MemberwiseClone();
        }
    }

    [Serializable]
    public class SmileLinesRoot
    {
        [JsonProperty("smileLines")]
        public SmileLines SmileLines { get; set; }
    }

}
