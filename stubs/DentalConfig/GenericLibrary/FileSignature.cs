// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.FileSignature.
namespace DentalConfig.GenericLibrary;

public enum FileSignature
{
}
