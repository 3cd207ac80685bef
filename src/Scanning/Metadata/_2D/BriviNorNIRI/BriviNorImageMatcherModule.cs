/*
 * Wraps one BriviNor2dImageMatcher, built in the constructor from the data the ScanDataLoader
 * loads. It exposes that matcher as the image matcher, jaw matcher and projector, offers no
 * constant transform, and disposes it when the module is disposed.
 */
using System;
using EvreNor.Scanning.Metadata._2D.Common;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

public class BriviNorImageMatcherModule : IImageMatcherModule, IDisposable
{
	private BriviNor2dImageMatcher _brivinorImageMatcher;

	public IJaw Jaw { get; }

	public ImageMatcher ImageMatcher => _brivinorImageMatcher;

	public IImageJawMatcher ImageJawMatcher => _brivinorImageMatcher;

	public ICanProjectFromPreviewTo3D Projector => _brivinorImageMatcher;

	public IHasConstantTransformFor3DImages? ConstantTransform => null;

	public IImageMatcherFactory Origin { get; }

	public BriviNorImageMatcherModule(IJaw jaw, IImageMatcherFactory origin, ScanDataLoader scanDataLoader)
	{
		Jaw = jaw;
		_brivinorImageMatcher = new BriviNor2dImageMatcher(jaw, scanDataLoader.LoadData());
		Origin = origin;
	}

	public void Dispose()
	{
		_brivinorImageMatcher?.Dispose();
	}
}
