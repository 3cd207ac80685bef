// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.ProfileProvider.
namespace ModelAttachmentsDotNet;

public partial class ProfileProvider
{
}
