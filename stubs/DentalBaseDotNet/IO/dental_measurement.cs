// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.dental_measurement.
namespace DentalBaseDotNet.IO;

public partial class dental_measurement
{
}
