// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtils+FileContentInSubdirectoriesCachePreviewFileEntry.
using System.Windows.Media.Imaging;

namespace DentalConfig.Utils;

public static partial class FileUtils
{
    // A preview picture of a library folder: its bytes (read now, or handed over from a cache) and the decoded, frozen bitmap.
    public partial class FileContentInSubdirectoriesCachePreviewFileEntry
    {
        private BitmapSource _bitmap;
        private bool _decoded;

        public FileContentInSubdirectoriesCachePreviewFileEntry(string fullFilename, bool loadNow, FileInfo fileInfo = null, int decodePixelWidth = 0, byte[] content = null)
        {
            FullFilename = fullFilename;
            DecodePixelWidth = decodePixelWidth;
            var info = fileInfo ?? (string.IsNullOrEmpty(fullFilename) ? null : new FileInfo(fullFilename));
            LastWriteTimeUtc = info != null && info.Exists ? info.LastWriteTimeUtc : (DateTime?)null;
            Length = info != null && info.Exists ? info.Length : (long?)null;
            FileContent = content;
            if (loadNow && FileContent == null && info != null && info.Exists)
                FileContent = File.ReadAllBytes(info.FullName);
        }

        private string FullFilename { get; }
        private int DecodePixelWidth { get; }
        private byte[] FileContent { get; set; }
        private DateTime? LastWriteTimeUtc { get; }
        private long? Length { get; }

        // Null when the file is missing or no picture.
        public BitmapSource FileContentAsBitmapSource
        {
            get
            {
                if (_decoded)
                    return _bitmap;
                _decoded = true;
                if (FileContent == null && File.Exists(FullFilename))
                    FileContent = File.ReadAllBytes(FullFilename);
                if (FileContent == null || FileContent.Length == 0)
                    return null;
                try
                {
                    var image = new BitmapImage();
                    using (var stream = new MemoryStream(FileContent))
                    {
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        if (DecodePixelWidth > 0)
                            image.DecodePixelWidth = DecodePixelWidth;
                        image.StreamSource = stream;
                        image.EndInit();
                    }
                    image.Freeze();
                    _bitmap = image;
                }
                catch (Exception ex) when (ex is NotSupportedException || ex is IOException || ex is ArgumentException || ex is InvalidOperationException)
                {
                    _bitmap = null;
                }
                return _bitmap;
            }
        }
    }
}
