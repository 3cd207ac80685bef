// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.DataExchange+PatientInfo.
namespace DentalConfig.Utils;

public partial class DataExchange
{
    public partial class PatientInfo
    {
    }
}
