// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RxForm.JsonSerialization.Model.RxJaw.
namespace DentalConfig.RxForm.JsonSerialization.Model;

public partial class RxJaw
{
}
