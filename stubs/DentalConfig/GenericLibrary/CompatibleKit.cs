// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.CompatibleKit.
namespace DentalConfig.GenericLibrary;

public partial class CompatibleKit
{
}
