using System.Globalization;

namespace System
{
    /// <summary>
    /// Stands in for int.Parse over a character span (.NET Core 2.1 and later), which .NET Framework
    /// 4.8 lacks; it parses the span's text.
    /// </summary>
    internal static class Int32SpanParsing
    {
        extension(int)
        {
            public static int Parse(ReadOnlySpan<char> s, NumberStyles style) => int.Parse(s.ToString(), style);
        }
    }
}
