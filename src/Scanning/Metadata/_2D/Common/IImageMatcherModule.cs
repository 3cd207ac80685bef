using System;

// ReSharper disable once CheckNamespace
namespace EvreNor.Scanning.Metadata._2D.Common
{
    /// <summary>
    /// Provides the capabilities to do full 4x4 transformations between a 2D image of a dental model
    /// and the location on the model that was imaged within the image.
    /// </summary>
    public interface IImageMatcherModule : IDisposable
    {
        IJaw Jaw { get; }
        ImageMatcher ImageMatcher { get; }
        IImageJawMatcher ImageJawMatcher { get; }
        ICanProjectFromPreviewTo3D Projector { get; }
        IHasConstantTransformFor3DImages ConstantTransform { get; }
        /// <summary>
        /// The factory that created this module. The module is disposable, so the caller of
        /// CreateModule owns it and must dispose it.
        /// </summary>
        IImageMatcherFactory Origin { get; }
    }
}
