// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RetVal.
namespace DentalBaseDotNet;

public enum RetVal
{
}
