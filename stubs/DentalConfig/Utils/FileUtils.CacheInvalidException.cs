// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtils+CacheInvalidException.
namespace DentalConfig.Utils;

public static partial class FileUtils
{
    // Thrown when a library cache no longer matches the files it was made from; may carry the entry reloaded from the files.
    public partial class CacheInvalidException : Exception
    {
        public CacheInvalidException() : base("The cache is not valid any more.")
        {
        }

        public CacheInvalidException(string message) : base(message)
        {
        }

        public CacheInvalidException(object reloadedEntry) : this()
        {
            ReloadedEntry = reloadedEntry;
        }

        private object ReloadedEntry { get; }
    }
}
