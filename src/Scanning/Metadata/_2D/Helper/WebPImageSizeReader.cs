/*
 * Reads the pixel size of a WebP image from the first header bytes of a stream without decoding
 * it. ReadImageSize consumes the 12-byte RIFF/WEBP preamble and the first chunk header, then picks
 * a struct by the chunk's FourCC and maps it straight from bytes with MemoryMarshal. Each step
 * advances the stream, so the calls must run in this order. Any short read, wrong tag or
 * unsupported chunk returns null.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace EvreNor.Scanning.Metadata._2D.Helper;

// Helper for Webp loading that doesn't require extra nuget libs
// from: https://developers.google.com/speed/webp/docs/riff_container#extended_file_format
public static partial class WebPImageSizeReader
{
    public static Size? ReadImageSize(Stream stream)
    {
        // The RIFF chunk size is read but not checked; only the tag matters here.
        if (ReadFromStream(stream, out RiffChunkHeader chunkHeader) is false || chunkHeader.FourCC.AsString != "RIFF")
        {
            return null;
        }

        if (ReadFromStream(stream, out FourCc webPType) is false || webPType.AsString != "WEBP")
        {
            return null;
        }

        if (ReadFromStream(stream, out RiffChunkHeader formatChunkHeader) is false)
        {
            return null;
        }

        // The first chunk decides the layout: simple lossy, lossless, or extended with a canvas
        // size header.
        return formatChunkHeader.FourCC.AsString switch
        {
            "VP8 " => ReadVp8LossyMetadata(stream),
            "VP8L" => ReadVp8LosslessMetadata(stream),
            "VP8X" => ReadExtendedWebPMetadata(stream),
            _ => null
        };
    }

    private static bool ReadFromStream<T>(Stream stream, out T value) where T : struct
    {
        // The byte count comes from each struct's explicit Size, so every read consumes exactly
        // that header's length.
        Span<byte> spanBuffer = stackalloc byte[Unsafe.SizeOf<T>()];

        // A single Read that returns fewer bytes counts as failure, even if more data would follow
        // on another call.
        if (stream.Read(spanBuffer) < spanBuffer.Length)
        {
            value = default;
            return false;
        }

        value = MemoryMarshal.Read<T>(spanBuffer);
        return true;
    }

    private static Size? ReadVp8LossyMetadata(Stream stream)
    {
        if (ReadFromStream(stream, out Vp8LossyFrameHeader header) is false || header.IsStartCodeValid is false)
        {
            return null;
        }

        // If either scale field is non-zero, the stored size is not the final image size, so null
        // is returned rather than a wrong size.
        if (header.UpscaleTypeWidth != 0 || header.UpscaleTypeHeight != 0)
        {
            return null;
        }

        return header.ImageSize;
    }

    private static Size? ReadVp8LosslessMetadata(Stream stream)
    {
        if (ReadFromStream(stream, out Vp8LosslessFrameHeader header) is false || header.IsSignatureValid is false || header.IsVersionValid is false)
        {
            return null;
        }

        return header.ImageSize;
    }

    private static Size? ReadExtendedWebPMetadata(Stream stream)
    {
        if (ReadFromStream(stream, out WebPExtendedFileFormatHeader header) is false)
        {
            return null;
        }

        return header.ImageSize;
    }

    [StructLayout(LayoutKind.Explicit, Size = 4 /* = sizeof(FourCC) */)]
    private struct FourCc
    {
        [FieldOffset(0)] public unsafe fixed byte Bytes[4];

        /// <summary>
        /// Converts the four tag bytes to ASCII in file order, so a tag like "VP8 " keeps its
        /// trailing space.
        /// </summary>
        public string AsString // works for little endian
        {
            get
            {
                unsafe
                {
                    fixed (byte* ptr = this.Bytes)
                    {
                        var span = new ReadOnlySpan<byte>(ptr, 4);
                        return Encoding.ASCII.GetString(span);
                    }
                }
            }
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 10 /* = sizeof(Vp8LossyFrameHeader) */)]
    private partial struct Vp8LossyFrameHeader
    {
        [FieldOffset(0)] public unsafe fixed byte FrameTag[3];
        [FieldOffset(3)] public unsafe fixed byte StartCode[3];
        [FieldOffset(6)] public readonly ushort HorizontalScaleAndWidth;
        [FieldOffset(8)] public readonly ushort VerticalScaleAndHeight;

        /// <summary>
        /// The top two bits of each 16-bit field hold the scale; shifting by 14 leaves only them.
        /// </summary>
        public readonly int UpscaleTypeWidth => HorizontalScaleAndWidth >> 14;

        public readonly int UpscaleTypeHeight => VerticalScaleAndHeight >> 14;

        public readonly unsafe bool IsStartCodeValid => StartCode[0] == 0x9D && StartCode[1] == 0x01 && StartCode[2] == 0x2A;

        /// <summary>
        /// Masking with 0x3FFF keeps the low 14 bits; for example, a field of 0x43C0 has scale 1
        /// and width 0x3C0 = 960.
        /// </summary>
        public readonly Size ImageSize => new(width: HorizontalScaleAndWidth & 0x3FFF, height: VerticalScaleAndHeight & 0x3FFF);
    }

    [StructLayout(LayoutKind.Explicit, Size = 5 /* = sizeof(Vp8LosslessFrameHeader) */)]
    private struct Vp8LosslessFrameHeader
    {
        [FieldOffset(0)] public readonly byte Signature;

        // Its easier to unpack these 32bit as single int
        [FieldOffset(1)] private readonly System.Collections.Specialized.BitVector32 ImageAndSizeAndAlphaAndVersion;

        /// <summary>
        /// Sections are chained low to high: width in bits 0-13, height in 14-27, alpha in 28 and
        /// version in 29-31 of the 32 bits after the signature.
        /// </summary>
        private static readonly System.Collections.Specialized.BitVector32.Section WidthSection = System.Collections.Specialized.BitVector32.CreateSection(maxValue: 0x3FFF);
        private static readonly System.Collections.Specialized.BitVector32.Section HeightSection = System.Collections.Specialized.BitVector32.CreateSection(maxValue: 0x3FFF, WidthSection);
        private static readonly System.Collections.Specialized.BitVector32.Section IsAlphaUsedSection = System.Collections.Specialized.BitVector32.CreateSection(maxValue: 0x1, HeightSection);

        private static readonly System.Collections.Specialized.BitVector32.Section VersionNumberSection = System.Collections.Specialized.BitVector32.CreateSection(maxValue: 0x7, IsAlphaUsedSection);

        public readonly bool IsSignatureValid => Signature == 0x2F;

        public readonly bool IsVersionValid => ImageAndSizeAndAlphaAndVersion[VersionNumberSection] == 0;

        /// <summary>
        /// The stream stores size minus one, so a stored 959 gives 960.
        /// </summary>
        public readonly Size ImageSize => new(width: ImageAndSizeAndAlphaAndVersion[WidthSection] + 1, height: ImageAndSizeAndAlphaAndVersion[HeightSection] + 1);
    }

    [StructLayout(LayoutKind.Explicit, Size = 8 /* = sizeof(RiffChunkHeader) */)]
    private struct RiffChunkHeader
    {
        [FieldOffset(0)] public readonly FourCc FourCC;
        [FieldOffset(4)] public readonly uint ChunkSize;
    }

    [StructLayout(LayoutKind.Explicit, Size = 10 /* = sizeof(WebPExtendedFileFormatHeader) */)]
    private partial struct WebPExtendedFileFormatHeader
    {
        [FieldOffset(0)] private readonly byte RsvILEXARBits;
        [FieldOffset(1)] private unsafe fixed byte Reserved[3];
        [FieldOffset(4)] private unsafe fixed byte CanvasWidthMinusOne[3];
        [FieldOffset(7)] private unsafe fixed byte CanvasHeightMinusOne[3];

        /// <summary>
        /// Each 24-bit value is assembled little-endian from three bytes and stored minus one;
        /// bytes BF 03 00 give 0x3BF = 959, so the width is 960.
        /// </summary>
        public readonly unsafe Size ImageSize => new(width: (CanvasWidthMinusOne[0] | CanvasWidthMinusOne[1] << 8 | CanvasWidthMinusOne[2] << 16) + 1,
            height: (CanvasHeightMinusOne[0] | CanvasHeightMinusOne[1] << 8 | CanvasHeightMinusOne[2] << 16) + 1);
    }
}
