// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RxForm.JsonSerialization.Model.RxTooth.
namespace DentalConfig.RxForm.JsonSerialization.Model;

public partial class RxTooth
{
}
