using System.Runtime.Serialization;
using System.Text;

using DentalConfig.RxForm.JsonSerialization.Model;
using DentalConfig.JsonSerialization;


namespace EvreNor.SyriBex.Model
{
	/// <summary>
	///  Information about a doctor/dentist.
	/// </summary>
	[System.Serializable]
	public record Doctor
	{
		/// <summary>
		/// Properties read and write these fields, but Equals and GetHashCode use the fields
		/// directly. A new field must be added to both, and to PrintMembers, or equality, hashing
		/// and text output fall out of step.
		/// </summary>
		private string _CompanyName;
		private string _ClinicalId;
		private string _DoctorId;
		private string _BrivinorDoctorId;
		private string _FirstName;
		private string _LastName;
		private string _ClinicAddress;
		private string _Phone;

		/// <summary>
		/// Required.  Probably translates to the clinic name
		/// </summary>
		public string CompanyName
		{
			get
			{
				return this._CompanyName;
			}
			set
			{
				this._CompanyName = value;
			}
		}

		/// <summary>
		/// Probably previously generated unique identifier for clinic
		/// </summary>
		public string ClinicalId
		{
			get
			{
				return this._ClinicalId;
			}
			set
			{
				this._ClinicalId = value;
			}
		}

		/// <summary>
		/// Required.  Probably previously generated unique identifier for specific doctor.
		/// </summary>
		public string DoctorId
		{
			get
			{
				return this._DoctorId;
			}
			set
			{
				this._DoctorId = value;
			}
		}

		/// <summary>
		/// Previously generated unique identifier for specific doctor from the Brivinor system.
		/// </summary>
		public string BrivinorDoctorId
		{
			get
			{
				return this._BrivinorDoctorId;
			}
			set
			{
				this._BrivinorDoctorId = value;
			}
		}

		/// <summary>
		/// First name of the doctor/dentist
		/// </summary>
		public string FirstName
		{
			get
			{
				return this._FirstName;
			}
			set
			{
				this._FirstName = value;
			}
		}

		/// <summary>
		/// Last name of the doctor/dentist
		/// </summary>
		public string LastName
		{
			get
			{
				return this._LastName;
			}
			set
			{
				this._LastName = value;
			}
		}

		/// <summary>
		/// Probably the line of the clinic address
		/// </summary>
		public string ClinicAddress
		{
			get
			{
				return this._ClinicAddress;
			}
			set
			{
				this._ClinicAddress = value;
			}
		}

		/// <summary>
		/// Probably the phone number of the dentist or clinic
		/// </summary>
		public string Phone
		{
			get
			{
				return this._Phone;
			}
			set
			{
				this._Phone = value;
			}
		}



		/// <summary>
		/// Adds forwards compatibility of JSON data.  
		/// 
		/// Any unrecognized properties deserialized from JSON will reside in this dictionary.  
		/// </summary>
		public Dictionary<string, dynamic> AdditionalData
		{
			get;
			set;
		}

		#region Constructors, initialization

		/// <summary>
		/// Called automatically when deserializing JSON.
		///
		/// Default value is used / actual value from serialized JSON guaranteed for non nullable properties.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserialized(StreamingContext context)
		{

			// Replaces any null left after deserialization with an empty string so readers of
			// these properties never see null. Values that were present, including empty strings,
			// are kept as they are.
			if (this.CompanyName == null)
			{
				this.CompanyName = string.Empty;
			}
			if (this.ClinicalId == null)
			{
				this.ClinicalId = string.Empty;
			}
			if (this.DoctorId == null)
			{
				this.DoctorId = string.Empty;
			}
			if (this.BrivinorDoctorId == null)
			{
				this.BrivinorDoctorId = string.Empty;
			}
			if (this.FirstName == null)
			{
				this.FirstName = string.Empty;
			}
			if (this.LastName == null)
			{
				this.LastName = string.Empty;
			}
			if (this.ClinicAddress == null)
			{
				this.ClinicAddress = string.Empty;
			}
			if (this.Phone == null)
			{
				this.Phone = string.Empty;
			}


			// Keeps AdditionalData non-null, because the copy constructor enumerates it and would
			// throw on null.
			if (this.AdditionalData == null)
			{
				this.AdditionalData = new Dictionary<string, dynamic>();
			}
		}


		/// <summary>
		/// Default constructor that sets the non nullable properties to their default values.
		/// </summary>
		public Doctor()
		{
			// JSON Schema default initialization for non-nullable properties.
			this.CompanyName = string.Empty;
				
			this.ClinicalId = string.Empty;
				
			this.DoctorId = string.Empty;
				
			this.BrivinorDoctorId = string.Empty;
				
			this.FirstName = string.Empty;
				
			this.LastName = string.Empty;
				
			this.ClinicAddress = string.Empty;
				
			this.Phone = string.Empty;

			// Any extended properties that are not recognized by the class will be serialized/deserialized/stored in this dictionary.
			// This adds forwards version compatibility of the JSON data models.
			this.AdditionalData = new Dictionary<string, dynamic>();

		}

		/// <summary>
		/// Copies a Doctor from form data. Only Phone falls back to an empty string here. The other
		/// strings take the form value exactly as it is.
		/// </summary>
		public Doctor(DentalConfig.RxForm.JsonSerialization.Model.Doctor formDataDoctor)
		{
			this.CompanyName = formDataDoctor.CompanyName;	
			this.ClinicalId = formDataDoctor.ClinicalId;
			this.DoctorId = formDataDoctor.DoctorId;
			this.BrivinorDoctorId = formDataDoctor.BrivinorDoctorId;
			this.FirstName = formDataDoctor.FirstName;
			this.LastName = formDataDoctor.LastName;
			this.ClinicAddress = formDataDoctor.ClinicAddress;
			this.Phone = formDataDoctor.Phone ?? "";

			// Any extended properties that are not recognized by the class will be serialized/deserialized/stored in this dictionary.
			// This adds forwards version compatibility of the JSON data models.
			this.AdditionalData = new Dictionary<string, dynamic>();
			// Each JsonElement is passed through GetObject before it is stored. Add throws if a
			// key appears twice.
			foreach(KeyValuePair<string, System.Text.Json.JsonElement> dataKeyValue in formDataDoctor.AdditionalData)
			{
				AdditionalData.Add(dataKeyValue.Key, dataKeyValue.Value.GetObject());
			}
		}

		/// <summary>
		/// Reversibly copies Doctor
		/// </summary>
		/// <param name="doctor"></param>
		public Doctor(Doctor doctor)
		{
			this.CompanyName = doctor.CompanyName;
			this.ClinicalId = doctor.ClinicalId;
			this.DoctorId = doctor.DoctorId;
			this.BrivinorDoctorId = doctor.BrivinorDoctorId;
			this.FirstName = doctor.FirstName;
			this.LastName = doctor.LastName;
			this.ClinicAddress = doctor.ClinicAddress;
			this.Phone = doctor.Phone;

			// Inserting items from sourc doctor into new dictionary.
			// This is safer than root.AdditionalData = doctor.AdditionalData because 
			// references to the same dictionary would not be isolated.
			this.AdditionalData = new Dictionary<string, dynamic>();
			// ToList takes a snapshot before enumerating. Keys and values go into a new
			// dictionary, so adding or removing entries on one copy leaves the other alone, but
			// the values are the same references. The source AdditionalData must not be null.
			foreach (KeyValuePair<string, dynamic> dataKeyValue in doctor.AdditionalData.ToList())
			{
				AdditionalData.Add(dataKeyValue.Key, dataKeyValue.Value);
			}

		}


		#endregion


		#region Code copied from DentalForm.

		/// <summary>
		/// Produces record-style text such as "Doctor { CompanyName = X, ..., AdditionalData = ...
		/// }". The space before the closing brace is added only when PrintMembers reports that it
		/// wrote members.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(nameof(Doctor));

			stringBuilder.Append(" " + "{ ");


			if (this.PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}

			stringBuilder.Append('}');

			return stringBuilder.ToString();
		}


		protected virtual bool PrintMembers(StringBuilder builder)
		{

			{
				// Throws InsufficientExecutionStackException rather than overflowing the stack
				// when text output nests deeply.
				System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
				builder.Append("CompanyName = ");
				builder.Append((object)CompanyName);
				builder.Append(", ClinicalId = ");
				builder.Append((object)ClinicalId);
				builder.Append(", DoctorId = ");
				builder.Append((object)DoctorId);
				builder.Append(", BrivinorDoctorId = ");
				builder.Append((object)BrivinorDoctorId);
				builder.Append(", FirstName = ");
				builder.Append((object)FirstName);
				builder.Append(", LastName = ");
				builder.Append((object)LastName);
				builder.Append(", ClinicAddress = ");
				builder.Append((object)ClinicAddress);
				builder.Append(", Phone = ");
				builder.Append((object)Phone);
				builder.Append(", AdditionalData = ");
				// A Dictionary prints as its type name, not its entries.
				builder.Append((object)AdditionalData);

				return true;
			}
		}

		public override int GetHashCode()
		{
			// Each step multiplies the running hash by -1521134295 and adds the next member's
			// hash. Overflow wraps in the default unchecked context, and a null string hashes to
			// 0. AdditionalData contributes its reference hash, so two doctors with matching
			// strings but separate dictionaries usually hash differently.
			return (((((((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._CompanyName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._ClinicalId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._DoctorId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._BrivinorDoctorId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._FirstName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._LastName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._ClinicAddress)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._Phone)) * -1521134295 + EqualityComparer<Dictionary<string, dynamic>>.Default.GetHashCode(this.AdditionalData);
		}

		/// <summary>
		/// EqualityContract must match, so a derived record never equals a plain Doctor. Dictionary
		/// does not override Equals, so AdditionalData matches only when both sides refer to the
		/// same instance. A copy made by Doctor(Doctor) therefore does not equal its source.
		/// </summary>
		public virtual bool Equals(Doctor? other)
		{
			return (object)this == other || ((object)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(this._CompanyName, other._CompanyName) && EqualityComparer<string>.Default.Equals(this._ClinicalId, other._ClinicalId) && EqualityComparer<string>.Default.Equals(this._DoctorId, other._DoctorId) && EqualityComparer<string>.Default.Equals(this._BrivinorDoctorId, other._BrivinorDoctorId) && EqualityComparer<string>.Default.Equals(this._FirstName, other._FirstName) && EqualityComparer<string>.Default.Equals(this._LastName, other._LastName) && EqualityComparer<string>.Default.Equals(this._ClinicAddress, other._ClinicAddress) && EqualityComparer<string>.Default.Equals(this._Phone, other._Phone) && EqualityComparer<Dictionary<string, dynamic>>.Default.Equals(this.AdditionalData, other.AdditionalData));
		}

		#endregion
	}
}
