// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Vertex.
namespace DentalBaseDotNet;

public partial class Vertex
{
}
