using System;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    /// <summary>
    /// File format specific implementation of <see cref="ImageMatcher"/> object based on given <see cref="IJaw"/>.
    /// Needs to be disposed after usage.
    /// </summary>
	public interface IImageMatcherModule : IDisposable
    {
        /// <summary>
        /// The parts of one module share the module's lifetime, so do not use them after it has
        /// been disposed.
        /// </summary>
        ImageMatcher ImageMatcher { get; }
        IImageJawMatcher ImageJawMatcher { get; }
        ICanProjectFromPreviewTo3D Projector { get; }
        IHasConstantTransformFor3DImages ConstantTransform { get; }
    }
}
