/*
 * Holds the general part of an order: scan id, alignment engine, arch, video, photo and report
 * choices, client and patient names, shade, planned material, notes and an extra-data dictionary.
 * The defaults are an unspecified engine, both arches, no video, no photo and a report. Instances
 * come from the empty constructor, a copy of another RxGeneral, or the rxform RxGeneral model.
 * After deserialization every string and AdditionalData are made non-null again. ToString and
 * PrintMembers render the members in the usual record style.
 */
using System.Text;
using DentalConfig.Extensions;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using DentalConfig;
using DentalConfig.JsonSerialization;
using DentalConfig.RxForm.JsonSerialization.Model;

namespace EvreNor.SyriBex.Model
{
    [Serializable]
    public record RxGeneral
    {
        public string ScanId { get; set; } = string.Empty;
        public ToothAlignmentEngine AlignmentEngine { get; set; } = ToothAlignmentEngine.Unspecified;
        public ArchType Arch { get; set; } = ArchType.Both;
        public VideoSelection Video { get; set; } = VideoSelection.No;
        public PhotoSelection Photo { get; set; } = PhotoSelection.No;
        public ReportSelection Report { get; set; } = ReportSelection.Yes;
        public string ClientName { get; set; } = string.Empty;
        public string PatientName { get; set; } = string.Empty;
        public string ToothShade { get; set; } = string.Empty;
        public string PlannedRestorativeMaterial { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// The initializer and this body both set AdditionalData. Either way a new instance starts
        /// with an empty, non-null dictionary.
        /// </summary>
        public RxGeneral() : base() => AdditionalData = [];

        /// <summary>
        /// Reverts JSON nulls to empty strings and an empty dictionary. The enum properties need no
        /// repair because they are value types and cannot be null.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (ScanId ==  null) ScanId = string.Empty;
            if (ClientName == null) ClientName = string.Empty;
            if (PatientName == null) PatientName = string.Empty;
            if (ToothShade == null) ToothShade = string.Empty;
            if (PlannedRestorativeMaterial == null) PlannedRestorativeMaterial = string.Empty;
            if (Notes == null) Notes = string.Empty;
            if (AdditionalData == null) AdditionalData = new Dictionary<string, object>();
        }
        
        /// <summary>
        /// With-expressions use this copy constructor. It copies each scalar and string, then
        /// builds a separate dictionary that holds the same value references. ToList snapshots the
        /// entries first. The property initializers run before this body, so every default is
        /// overwritten.
        /// </summary>
        public RxGeneral(RxGeneral formDataGeneral)
        {
            Notes = string.Empty;
            ScanId = formDataGeneral.ScanId;
            AlignmentEngine = formDataGeneral.AlignmentEngine;
            Arch = formDataGeneral.Arch;
            Video = formDataGeneral.Video;
            Photo = formDataGeneral.Photo;
            Report = formDataGeneral.Report;
            ClientName = formDataGeneral.ClientName;
            PatientName = formDataGeneral.PatientName;
            ToothShade = formDataGeneral.ToothShade;
            PlannedRestorativeMaterial = formDataGeneral.PlannedRestorativeMaterial;
            Notes = formDataGeneral.Notes;
            AdditionalData = [];
            foreach (var item in formDataGeneral.AdditionalData.ToList())
            {
                AdditionalData.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Converts the rxform model one property at a time. Every name matches except the engine,
        /// where FiposEngine feeds AlignmentEngine.
        /// </summary>
        public RxGeneral(DentalConfig.RxForm.JsonSerialization.Model.RxGeneral formDataGeneral)
        {
            ScanId = formDataGeneral.ScanId;
            AlignmentEngine = formDataGeneral.FiposEngine;
            Arch = formDataGeneral.Arch;
            Video = formDataGeneral.Video;
            Photo = formDataGeneral.Photo;
            Report = formDataGeneral.Report;
            ClientName = formDataGeneral.ClientName;
            PatientName = formDataGeneral.PatientName;
            ToothShade = formDataGeneral.ToothShade;
            PlannedRestorativeMaterial = formDataGeneral.PlannedRestorativeMaterial;
            Notes = formDataGeneral.Notes;
            AdditionalData = [];
            // GetObject unwraps each rxform value into a plain object. Dictionary.Add throws if a
            // key appears twice.
            foreach (var item in formDataGeneral.AdditionalData)
            {
                AdditionalData.Add(item.Key, item.Value.GetObject());
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(nameof(RxGeneral)).Append(" { ");
            if (PrintMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');
            return sb.ToString();
        }
        
        /// <summary>
        /// Enum values print by name, for example Arch = Both. Null strings append nothing through
        /// the object cast. AdditionalData shows only the dictionary's type name, so its entries
        /// never appear in ToString.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("ScanId = ");
            builder.Append((object?)this.ScanId);
            builder.Append(", AlignmentEngine = ");
            builder.Append(this.AlignmentEngine.ToString());
            builder.Append(", Arch = ");
            builder.Append(this.Arch.ToString());
            builder.Append(", Video = ");
            builder.Append(this.Video.ToString());
            builder.Append(", Photo = ");
            builder.Append(this.Photo.ToString());
            builder.Append(", Report = ");
            builder.Append(this.Report.ToString());
            builder.Append(", ClientName = ");
            builder.Append((object?)this.ClientName);
            builder.Append(", PatientName = ");
            builder.Append((object?)this.PatientName);
            builder.Append(", ToothShade = ");
            builder.Append((object?)this.ToothShade);
            builder.Append(", PlannedRestorativeMaterial = ");
            builder.Append((object?)this.PlannedRestorativeMaterial);
            builder.Append(", Notes = ");
            builder.Append((object?)this.Notes);
            builder.Append(", AdditionalData = ");
            builder.Append((object?)this.AdditionalData);
            return true;
        }
    }
}
