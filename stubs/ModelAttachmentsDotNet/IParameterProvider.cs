// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.IParameterProvider.
namespace ModelAttachmentsDotNet;

public partial interface IParameterProvider
{
}
