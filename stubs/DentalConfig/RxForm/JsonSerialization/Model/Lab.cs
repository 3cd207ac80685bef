// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RxForm.JsonSerialization.Model.Lab.
namespace DentalConfig.RxForm.JsonSerialization.Model;

public partial class Lab
{
}
