// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RxForm.JsonSerialization.Model.Doctor.
namespace DentalConfig.RxForm.JsonSerialization.Model;

public partial class Doctor
{
}
