// Part E. Stand-in for the maker's Dental assembly, type Dental.Legacy.ImplantLibrary.AbutmentBottomDotNet.
namespace Dental.Legacy.ImplantLibrary;

public partial class AbutmentBottomDotNet
{
}
