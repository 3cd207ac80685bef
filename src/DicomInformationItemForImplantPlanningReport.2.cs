/*
 * Holds four strings: a description plus patient, static-jaw prosthesis and moving-jaw prosthesis
 * texts. They are set by the constructor and can be changed afterwards through public setters.
 */
namespace EvreNor
{
	public class DicomInformationItemForImplantPlanningReport
	{
		public string Description { get; set; }
		public string PatientInformation { get; set; }
		public string ProsthesisStaticJawInformation { get; set; }
		public string ProsthesisMovingJawInformation { get; set; }


		/// <summary>
		/// Stores each argument unchanged in the property of the same name; nulls are kept as null.
		/// </summary>
		public DicomInformationItemForImplantPlanningReport(string description, string patientInformation,
			string prosthesisStaticJawInformation, string prosthesisMovingJawInformation)
		{
			Description = description;
			PatientInformation = patientInformation;
			ProsthesisStaticJawInformation = prosthesisStaticJawInformation;
			ProsthesisMovingJawInformation = prosthesisMovingJawInformation;
		}
	}
}
