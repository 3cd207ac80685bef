/*
 * Holds a patient's name, date of birth, gender and an open dictionary of extra values. It can be
 * built empty, copied from another Patient, or converted from the rxform Patient model, whose
 * extra values are unwrapped with GetObject. Every construction path, and the
 * after-deserialization hook, leaves the two names and AdditionalData non-null. ToString prints
 * the record in the usual record style through its own PrintMembers.
 */
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json.Serialization;
using DentalConfig;
using DentalConfig.JsonSerialization;
using DentalConfig.RxForm.JsonSerialization.Model;

namespace EvreNor.SyriBex.Model
{
    [Serializable]
    public record Patient
    {
        public string LastName { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public DateTime? DateOfBirth { get; set; } = null;
        public Gender Gender { get; set; } = Gender.NotSpecified;
        public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// A serializer can write null over the initializers, for example from a JSON null. This
        /// callback restores empty strings and an empty dictionary so code reading these properties
        /// need not check for null.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (LastName == null) LastName = string.Empty;
            if (FirstName == null) FirstName = string.Empty;
            if (AdditionalData == null) AdditionalData = new Dictionary<string, object>();
        }

        public Patient() :  base()
        {
        }

        /// <summary>
        /// The language uses this constructor for with-expressions. It fills a new dictionary, so
        /// the two records do not share one, but the stored values themselves are the same object
        /// references. ToList takes a snapshot of the source entries before adding them.
        /// </summary>
        public Patient(Patient formDataPatient)
        {
            LastName = formDataPatient.LastName;
            FirstName = formDataPatient.FirstName;
            DateOfBirth = formDataPatient.DateOfBirth;
            Gender = formDataPatient.Gender;
            AdditionalData = [];
            foreach (var item in formDataPatient.AdditionalData.ToList())
            {
                AdditionalData.Add(item.Key, item.Value);
            }
        }
        
        /// <summary>
        ///  From form data to config data.
        /// </summary>
        /// <param name="formDataPatient">Patient data in rxform format.</param>
        public Patient(DentalConfig.RxForm.JsonSerialization.Model.Patient formDataPatient)
        {
            LastName = formDataPatient.LastName;
            FirstName = formDataPatient.FirstName;
            DateOfBirth = formDataPatient.DateOfBirth;
            Gender = formDataPatient.Gender;
            AdditionalData = [];
            foreach (var item in formDataPatient.AdditionalData)
            {
                AdditionalData.Add(item.Key, item.Value.GetObject());
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(nameof(Patient)).Append(" { ");
            if (PrintMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');
            return sb.ToString();
        }
        
        /// <summary>
        /// Casting to object makes a null name or date append nothing. The dictionary prints as its
        /// type name, not its entries.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            builder.Append("LastName = ");
            builder.Append((object?)this.LastName);
            builder.Append(", FirstName = ");
            builder.Append((object?)this.FirstName);
            builder.Append(", DateOfBirth = ");
            builder.Append((object?)this.DateOfBirth);
            builder.Append(", Gender = ");
            builder.Append(this.Gender.ToString());
            builder.Append(", AdditionalData = ");
            builder.Append((object?)this.AdditionalData);
            return true;
        }
    }
}
