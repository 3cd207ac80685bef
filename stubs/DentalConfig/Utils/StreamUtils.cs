// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.StreamUtils.
namespace DentalConfig.Utils;

public static partial class StreamUtils
{
    // Reads until count bytes are read or the stream ends; gives the number read.
    public static int ReadAtLeast(Stream stream, byte[] buffer, int offset, int count)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        int total = 0;
        while (total < count)
        {
            int read = stream.Read(buffer, offset + total, count - total);
            if (read <= 0)
                break;
            total += read;
        }
        return total;
    }
}
