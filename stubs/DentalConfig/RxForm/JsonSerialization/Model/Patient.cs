// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RxForm.JsonSerialization.Model.Patient.
namespace DentalConfig.RxForm.JsonSerialization.Model;

public partial class Patient
{
}
