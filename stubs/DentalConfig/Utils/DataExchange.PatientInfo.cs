// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.DataExchange+PatientInfo.
namespace DentalConfig.Utils;

public static partial class DataExchange
{
    // Patient data of a patient info file (XML root <PatientInfo>).
    [Serializable]
    [System.Xml.Serialization.XmlRoot("PatientInfo")]
    public partial class PatientInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
