/*
 * Serializable alignment result with per-tooth and restorative transforms keyed by tooth number, a
 * minimum stage count and an optional version string.
 */
using System.Windows.Media.Media3D;
using DentalBaseDotNet;

namespace EvreNor.SyriBex;

[Serializable]
public class OrthoFiposResult
{
	public IReadOnlyDictionary<int, Matrix4> ToothTransforms { get; set; }

	public IReadOnlyDictionary<int, Matrix4> RestorativeTransforms { get; set; }

	public int MinStageCount { get; set; }

	public string? DaliVersion { get; set; }
}
