/*
 * Holds one row of an implant planning report: a description plus text for the patient, static-jaw
 * prosthesis and moving-jaw prosthesis columns. The constructor sets all four values, and they
 * stay writable afterward.
 */
namespace EvreNor
{
    public class DicomInformationItemForImplantPlanningReport
    {
        public string Description { get; set; }
        public string PatientInformation { get; set; }
        public string ProsthesisStaticJawInformation { get; set; }
        public string ProsthesisMovingJawInformation { get; set; }

        public DicomInformationItemForImplantPlanningReport(string description, string patientInformation, string prosthesisStaticJawInformation,
          string prosthesisMovingJawInformation)
        {
            this.Description = description;
            this.PatientInformation = patientInformation;
            this.ProsthesisStaticJawInformation = prosthesisStaticJawInformation;
            this.ProsthesisMovingJawInformation = prosthesisMovingJawInformation;
        }
    }
}
