// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFileFormat.
namespace DentalBaseDotNet;

public enum MeshFileFormat
{
}
