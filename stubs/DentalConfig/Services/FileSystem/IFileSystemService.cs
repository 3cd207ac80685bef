// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.FileSystem.IFileSystemService.
namespace DentalConfig.Services.FileSystem;

public partial interface IFileSystemService
{
}
