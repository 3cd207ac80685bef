// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RxForm.RxFormRoot.
namespace DentalConfig.RxForm;

public partial class RxFormRoot
{
}
