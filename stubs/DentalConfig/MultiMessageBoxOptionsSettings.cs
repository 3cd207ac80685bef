// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBoxOptionsSettings`1.
namespace DentalConfig;

public partial class MultiMessageBoxOptionsSettings<T>
{
}
