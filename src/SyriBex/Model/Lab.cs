using System.Runtime.Serialization;
using System.Text;

using DentalConfig.RxForm.JsonSerialization.Model;
using DentalConfig.JsonSerialization;

namespace EvreNor.SyriBex.Model
{
	/// <summary>
	///  Information about the lab that that shipment or scan is being sent to.
	/// </summary>
	[System.Serializable]
	public record Lab
	{
		/// <summary>
		/// Properties read and write these fields, but Equals and GetHashCode compare the fields
		/// directly. Any new field must be added to both, and to PrintMembers, to keep equality and
		/// text output consistent.
		/// </summary>
		private string _LaboratoryName;
		private string _WelnodorUser;
		private string _UserId;
		private string _BrivinorLabUserId;
		private string _FirstName;
		private string _LastName;
		private string _Address;
		private string _Phone;

		/// <summary>
		/// Required.
		/// </summary>
		public string LaboratoryName
		{
			get
			{
				return this._LaboratoryName;
			}
			set
			{
				this._LaboratoryName = value;
			}
		}

		/// <summary>
		/// Required.
		/// </summary>
		public string WelnodorUser
		{
			get
			{
				return this._WelnodorUser;
			}
			set
			{
				this._WelnodorUser = value;
			}
		}

		/// <summary>
		/// Required.
		/// </summary>
		public string UserId
		{
			get
			{
				return this._UserId;
			}
			set
			{
				this._UserId = value;
			}
		}

		/// <summary>
		/// Guid used by Brivinor for the cloud based data
		/// </summary>
		public string BrivinorLabUserId
		{
			get
			{
				return this._BrivinorLabUserId;
			}
			set
			{
				this._BrivinorLabUserId = value;
			}
		}

		/// <summary>
		/// First name of the lab technician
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
		/// Last name of the lab technician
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
		/// Shipping address of the lab
		/// </summary>
		public string Address
		{
			get
			{
				return this._Address;
			}
			set
			{
				this._Address = value;
			}
		}

		/// <summary>
		/// Phone number of the lab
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

			// Replaces any null left after deserialization with an empty string so readers never
			// see null. Values that were present are kept, even when they are empty.
			if (this.LaboratoryName == null)
			{
				this.LaboratoryName = string.Empty;
			}
			if (this.WelnodorUser == null)
			{
				this.WelnodorUser = string.Empty;
			}
			if (this.UserId == null)
			{
				this.UserId = string.Empty;
			}
			if (this.BrivinorLabUserId == null)
			{
				this.BrivinorLabUserId = string.Empty;
			}
			if (this.FirstName == null)
			{
				this.FirstName = string.Empty;
			}
			if (this.LastName == null)
			{
				this.LastName = string.Empty;
			}
			if (this.Address == null)
			{
				this.Address = string.Empty;
			}
			if (this.Phone == null)
			{
				this.Phone = string.Empty;
			}


			// Keeps AdditionalData non-null, because Lab(Lab) enumerates it and would throw on
			// null.
			if (this.AdditionalData == null)
			{
				this.AdditionalData = new Dictionary<string, dynamic>();
			}
		}


		/// <summary>
		/// Default constructor that sets the non nullable properties to their default values.
		/// </summary>
		public Lab()
		{
			// JSON Schema default initialization for non-nullable properties.
			this.LaboratoryName = string.Empty;
				
			this.WelnodorUser = string.Empty;
				
			this.UserId = string.Empty;
				
			this.BrivinorLabUserId = string.Empty;
				
			this.FirstName = string.Empty;
				
			this.LastName = string.Empty;
				
			this.Address = string.Empty;
				
			this.Phone = string.Empty;

			// Any extended properties that are not recognized by the class will be serialized/deserialized/stored in this dictionary.
			// This adds forwards version compatibility of the JSON data models.
			this.AdditionalData = new Dictionary<string, dynamic>();

		}

		/// <summary>
		/// Copies a Lab from form data. Unlike the Doctor form constructor, no field has a null
		/// fallback, so each string is exactly the form value.
		/// </summary>
		public Lab(DentalConfig.RxForm.JsonSerialization.Model.Lab formDataLab)
		{
			this.LaboratoryName = formDataLab.LaboratoryName;	
			this.WelnodorUser = formDataLab.WelnodorUser;
			this.UserId = formDataLab.UserId;
			this.BrivinorLabUserId = formDataLab.BrivinorLabUserId;
			this.FirstName = formDataLab.FirstName;
			this.LastName = formDataLab.LastName;
			this.Address = formDataLab.Address;
			this.Phone = formDataLab.Phone;

			// Any extended properties that are not recognized by the class will be serialized/deserialized/stored in this dictionary.
			// This adds forwards version compatibility of the JSON data models.
			this.AdditionalData = new Dictionary<string, dynamic>();
			// Each JsonElement is passed through GetObject before it is stored. Add throws if a
			// key appears twice.
			foreach(KeyValuePair<string, System.Text.Json.JsonElement> dataKeyValue in formDataLab.AdditionalData)
			{
				AdditionalData.Add(dataKeyValue.Key, dataKeyValue.Value.GetObject());
			}
		}

		/// <summary>
		/// Reversibly copies Lab
		/// </summary>
		/// <param name="lab"></param>
		public Lab(Lab lab)
		{
			this.LaboratoryName = lab.LaboratoryName;
			this.WelnodorUser = lab.WelnodorUser;
			this.UserId = lab.UserId;
			this.BrivinorLabUserId = lab.BrivinorLabUserId;
			this.FirstName = lab.FirstName;
			this.LastName = lab.LastName;
			this.Address = lab.Address;
			this.Phone = lab.Phone;

			// Inserting items from sourc lab into new dictionary.
			// This is safer than root.AdditionalData = lab.AdditionalData because 
			// references to the same dictionary would not be isolated.
			this.AdditionalData = new Dictionary<string, dynamic>();
			// ToList takes a snapshot before enumerating. Entries go into a new dictionary, so
			// adding or removing keys on one copy does not affect the other, but the values are
			// the same references. The source AdditionalData must not be null.
			foreach (KeyValuePair<string, dynamic> dataKeyValue in lab.AdditionalData.ToList())
			{
				AdditionalData.Add(dataKeyValue.Key, dataKeyValue.Value);
			}

		}


		#endregion


		#region Code copied from DentalForm
		/// <summary>
		/// Produces record-style text such as "Lab { LaboratoryName = X, ..., AdditionalData = ...
		/// }". The space before the closing brace is added only when PrintMembers reports that it
		/// wrote members.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(nameof(Lab));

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
				// when this is reached through deeply nested text output.
				System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
				builder.Append("LaboratoryName = ");
				builder.Append((object)LaboratoryName);
				builder.Append(", WelnodorUser = ");
				builder.Append((object)WelnodorUser);
				builder.Append(", UserId = ");
				builder.Append((object)UserId);
				builder.Append(", BrivinorLabUserId = ");
				builder.Append((object)BrivinorLabUserId);
				builder.Append(", FirstName = ");
				builder.Append((object)FirstName);
				builder.Append(", LastName = ");
				builder.Append((object)LastName);
				builder.Append(", Address = ");
				builder.Append((object)Address);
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
			// 0. AdditionalData contributes its reference hash, so labs with matching strings but
			// separate dictionaries usually hash differently.
			return (((((((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._LaboratoryName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._WelnodorUser)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._UserId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._BrivinorLabUserId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._FirstName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._LastName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._Address)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._Phone)) * -1521134295 + EqualityComparer<Dictionary<string, dynamic>>.Default.GetHashCode(this.AdditionalData);
		}

		public virtual bool Equals(Lab? other)
		{
			// EqualityContract must match, so a derived record never equals a plain Lab.
			// AdditionalData compares by reference, since Dictionary does not override Equals. A
			// copy made by Lab(Lab) therefore does not equal its source.
			return (object)this == other || ((object)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(this._LaboratoryName, other._LaboratoryName) && EqualityComparer<string>.Default.Equals(this._WelnodorUser, other._WelnodorUser) && EqualityComparer<string>.Default.Equals(this._UserId, other._UserId) && EqualityComparer<string>.Default.Equals(this._BrivinorLabUserId, other._BrivinorLabUserId) && EqualityComparer<string>.Default.Equals(this._FirstName, other._FirstName) && EqualityComparer<string>.Default.Equals(this._LastName, other._LastName) && EqualityComparer<string>.Default.Equals(this._Address, other._Address) && EqualityComparer<string>.Default.Equals(this._Phone, other._Phone) && EqualityComparer<Dictionary<string, dynamic>>.Default.Equals(this.AdditionalData, other.AdditionalData));
		}

		#endregion
	}
}
