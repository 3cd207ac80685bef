// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute+EvaluationMode.
namespace DentalConfig.GenericLibrary;

public partial class IncludeInGenericSignatureAttribute
{
    public partial class EvaluationMode
    {
    }
}
