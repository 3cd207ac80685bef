// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ScrewChannelAngulationType.
namespace DentalConfig.Utils;

public enum ScrewChannelAngulationType
{
}
