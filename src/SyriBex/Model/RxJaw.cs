/*
 * Stores per-jaw data as two int-keyed maps of RxTooth, Upper and Lower, plus an extra-data
 * dictionary. Copying from this type or from the rxform RxJaw builds fresh maps. Each tooth entry
 * is passed through the RxTooth constructor rather than stored as-is. The empty constructor and
 * the after-deserialization hook both keep all three collections non-null.
 */
using System.Text;
using System.Text.Json.Serialization;
using DentalConfig;
using DentalConfig.JsonSerialization;
using DentalConfig.RxForm.JsonSerialization.Model;
using System.Runtime.Serialization;

namespace EvreNor.SyriBex.Model
{
    [Serializable]
    public record RxJaw
    {
        /// <summary>
        /// These two maps have no initializer, so each constructor and OnDeserialized must assign
        /// them.
        /// </summary>
        public Dictionary<int, RxTooth> Upper { get; set; }
        public Dictionary<int, RxTooth> Lower { get; set; }
        public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
        public RxJaw() :  base()
        {
            Upper = [];
            Lower = [];
            AdditionalData = [];
        }

        /// <summary>
        /// Replaces null collections left by a serializer with empty ones.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (Upper == null) Upper = new Dictionary<int, RxTooth>();
            if (Lower == null) Lower = new Dictionary<int, RxTooth>();
            if (AdditionalData == null) AdditionalData = new Dictionary<string, object>();
        }
        
        /// <summary>
        /// Lower is filled before Upper. Each source tooth becomes a new RxTooth, and each extra
        /// value is unwrapped with GetObject.
        /// </summary>
        public RxJaw(DentalConfig.RxForm.JsonSerialization.Model.RxJaw formDataJaw)
        {
            Lower = [];
            foreach (var item in formDataJaw.Lower.ToList())
            {
                Lower.Add(item.Key, new RxTooth(item.Value));
            }

            Upper = [];
            foreach (var item in formDataJaw.Upper.ToList())
            {
                Upper.Add(item.Key, new RxTooth(item.Value));
            }

            AdditionalData = [];
            foreach (var item in formDataJaw.AdditionalData)
            {  
                AdditionalData.Add(item.Key, item.Value.GetObject());
            }
        }

        /// <summary>
        /// With-expressions use this constructor. Tooth entries are rebuilt through RxTooth, while
        /// the AdditionalData values keep the same references.
        /// </summary>
        public RxJaw(Model.RxJaw jaw)
        {
            Lower = [];
            foreach (var item in jaw.Lower.ToList())
            {
                Lower.Add(item.Key, new RxTooth(item.Value));
            }

            Upper = [];
            foreach (var item in jaw.Upper.ToList())
            {
                Upper.Add(item.Key, new RxTooth(item.Value));
            }

            AdditionalData = [];
            foreach (var item in jaw.AdditionalData.ToList())
            {  
                AdditionalData.Add(item.Key, item.Value);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(nameof(RxJaw)).Append(" { ");
            if (PrintMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');
            return sb.ToString();
        }
        
        /// <summary>
        /// Dictionaries print only their type names, so tooth entries do not appear in ToString.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Upper = ");
            builder.Append((object?)this.Upper);
            builder.Append(", Lower = ");
            builder.Append((object?)this.Lower);
            builder.Append(", AdditionalData = ");
            builder.Append((object?)this.AdditionalData);
            return true;
        }
    }
}
