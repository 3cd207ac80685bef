// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RxForm.OrthoRxFormJsonSerializer.
namespace DentalConfig.RxForm;

public partial class OrthoRxFormJsonSerializer
{
}
