using System;
using System.Drawing;

namespace EvreNor.SmileDesign;

/// <summary>
/// An image representing a photograph of a human face.
/// </summary>
public interface IFaceImage : IDisposable
{
    /// <summary>
    /// The underlying bitmap. If not available in this implementation (e.g. native types),
    /// may return null.
    /// Other types may also find useful to implement this. 
    /// </summary>
    public Bitmap Bitmap { get; }
    /// <summary>
    /// Width of the image in pixels.
    /// </summary>
    public int Width { get; }
    /// <summary>
    /// Height of the image in pixels.
    /// </summary>
    public int Height { get; }
}
