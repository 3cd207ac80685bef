using System.Runtime.Serialization;
using System.Text;


namespace EvreNor.SyriBex.Model
{
	/// <summary>
	/// Contains all the information for scanning and designing an ART jaw, CrowTail base, and shells.
	/// </summary>
	[System.Serializable]
	public record BelriRexRx
	{
		/// <summary>
		/// The version of the software that created the Rx.  Used to enable forwards and reverse version compatibility.
		/// 
		/// Not enums because the generator generates new enum types for composed Rx models which causes version incompatibilities.
		/// </summary>
		public string Version
		{
			get;
			set;
		}


		/// <summary>
		/// Timestamp of when the Rx was created
		/// </summary>
		public DateTimeOffset? Created
		{
			get;
			set;
		}

		/// <summary>
		/// General Rx information
		/// </summary>
		public RxGeneral General
		{
			get;
			set;
		}

		/// <summary>
		/// Information about the Doctor/Dentist that submitted the case.
		/// </summary>
		public Doctor Doctor
		{
			get;
			set;
		}

		/// <summary>
		/// Information about the lab that the case is shipped to.
		/// </summary>
		public Lab Lab
		{
			get;
			set;
		}

		/// <summary>
		/// Information about the patient.
		/// </summary>
		public Patient Patient
		{
			get;
			set;
		}


		/// <summary>
		/// Parameters for the models of the upper and lower jaw.
		/// </summary>
		public RxJaw Jaw
		{
			get;
			set;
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
			// Fills members missing from the JSON with defaults so nested objects are never null
			// after this runs. Created is nullable and stays null when it is absent.
			if (this.Version == null)
			{
				this.Version = string.Empty;
			}
			if (this.General == null)
			{
				this.General = new RxGeneral();
			}
			if (this.Doctor == null)
			{
				this.Doctor = new Doctor();
			}
			if (this.Lab == null)
			{
				this.Lab = new Lab();
			}
			if (this.Patient == null)
			{
				this.Patient = new Patient();
			}
			if (this.Jaw == null)
			{
				this.Jaw = new RxJaw();
			}


			if (this.AdditionalData == null)
			{
				this.AdditionalData = new Dictionary<string, dynamic>();
			}
		}


		/// <summary>
		/// Default constructor that sets the non nullable properties to their default values.
		/// </summary>
		public BelriRexRx()
		{
			// Defaulting version as it should be valid at this point.  
			// If this becoming inconsistent is a concern then this can be  set in the constructors where its needed.
			// The risk is transcribing the version numbers instead of reusing the local varilable in 
			this.Version = CurrentVersion.Version;

			// Defaulting the date to the current date instead of Jan 1st 
			this.Created = DateTimeOffset.UtcNow;

			// Each nested record starts with its own empty-string defaults, so a new instance
			// never holds a null member.
			this.General = new RxGeneral();
			this.Doctor = new Doctor();
			this.Lab = new Lab();
			this.Patient = new Patient();
			this.Jaw = new RxJaw();


			// Any extended properties that are not recognized by the class will be serialized/deserialized/stored in this dictionary.
			// This adds forwards version compatibility of the JSON data models.
			this.AdditionalData = new Dictionary<string, dynamic>();

		}

		#endregion

		#region Code copied from DentalForm

		#region Object overrides
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(nameof(BelriRexRx));

			stringBuilder.Append(" " + "{ ");


			// The nested records print through their own ToString inside this text.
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
				// Doctor, Lab and Patient print by calling their own PrintMembers, so output
				// nests. This guard throws InsufficientExecutionStackException before the stack
				// overflows.
				System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
				builder.Append("Version = ");
				builder.Append((object)Version);
				builder.Append(", Created = ");
				// A null Created prints as an empty string.
				builder.Append(Created.ToString());
				builder.Append(", General = ");
				builder.Append((object)General);
				builder.Append(", Doctor = ");
				builder.Append((object)Doctor);
				builder.Append(", Lab = ");
				builder.Append((object)Lab);
				builder.Append(", Patient = ");
				builder.Append((object)Patient);
				builder.Append(", Jaw = ");
				builder.Append((object)Jaw);
				builder.Append(", AdditionalData = ");
				builder.Append((object)AdditionalData);

				return true;
			}
		}

		public override int GetHashCode()
		{
			// Nested records hash through their own GetHashCode, so the references of their
			// AdditionalData dictionaries feed into this value too.
			return (((((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Version)) * -1521134295 + EqualityComparer<DateTimeOffset?>.Default.GetHashCode(this.Created)) * -1521134295 + EqualityComparer<RxGeneral>.Default.GetHashCode(this.General)) * -1521134295 + EqualityComparer<Doctor>.Default.GetHashCode(this.Doctor)) * -1521134295 + EqualityComparer<Lab>.Default.GetHashCode(this.Lab)) * -1521134295 + EqualityComparer<Patient>.Default.GetHashCode(this.Patient)) * -1521134295 + EqualityComparer<RxJaw>.Default.GetHashCode(this.Jaw)) * -1521134295 + EqualityComparer<Dictionary<string, dynamic>>.Default.GetHashCode(this.AdditionalData);
		}

		public virtual bool Equals(BelriRexRx? other)
		{
			// Nested members compare through their own Equals. AdditionalData compares by
			// reference, both here and inside them. Because Created defaults to the current UTC
			// time, two separately constructed instances seldom compare equal.
			return (object)this == other || ((object)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(this.Version, other.Version) && EqualityComparer<DateTimeOffset?>.Default.Equals(this.Created, other.Created) && EqualityComparer<RxGeneral>.Default.Equals(this.General, other.General) && EqualityComparer<Doctor>.Default.Equals(this.Doctor, other.Doctor) && EqualityComparer<Lab>.Default.Equals(this.Lab, other.Lab) && EqualityComparer<Patient>.Default.Equals(this.Patient, other.Patient) && EqualityComparer<RxJaw>.Default.Equals(this.Jaw, other.Jaw) && EqualityComparer<Dictionary<string, dynamic>>.Default.Equals(this.AdditionalData, other.AdditionalData));
		}

		/// <summary>
		/// This is the copy constructor used by with-expressions. The copy is shallow: nested
		/// records and AdditionalData are shared with the original. Changing a property of a nested
		/// record, or an entry of AdditionalData, shows through both. Unlike Doctor(Doctor) and
		/// Lab(Lab), no new dictionary is made.
		/// </summary>
		protected BelriRexRx(BelriRexRx original)
		{
			this.Version = original.Version;
			this.Created = original.Created;
			this.General = original.General;
			this.Doctor = original.Doctor;
			this.Lab = original.Lab;
			this.Patient = original.Patient;
			this.Jaw = original.Jaw;
			this.AdditionalData = original.AdditionalData;
		}

		#endregion

		#endregion
	}
}
