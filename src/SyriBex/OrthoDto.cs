/*
 * Holds per-tooth cut-plane transforms with optional zoom and view data, an optional alignment
 * result, a step id and prescription entries in one serializable container. After deserialization,
 * any collection that came back null is replaced with an empty one.
 */
using DentalBaseDotNet;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Media3D;

namespace EvreNor.SyriBex;

[Serializable]
public class OrthoDto
{
	public Dictionary<(int, ToothPlaneType), Matrix4> CutPlaneTransformations = new Dictionary<(int, ToothPlaneType), Matrix4>();

	public Dictionary<(int, ToothPlaneType), AdditionalData> AdditionalCutPlaneData = new Dictionary<(int, ToothPlaneType), AdditionalData>();

	public OrthoFiposResult? FiposResult;

	public string? IntermediateStepGuid;

	public List<FiposRxData> FiposRxDataList = [];

	/// <summary>
	/// Runs after deserialization so that data written without these collections still gives
	/// non-null dictionaries and a non-null list, and callers can add entries without null checks.
	/// </summary>
	[OnDeserialized]
	internal void OnDeserialized(StreamingContext context)
	{
		if (CutPlaneTransformations == null!)
		{
			CutPlaneTransformations = new Dictionary<(int, ToothPlaneType), Matrix4>();
		}

		if (AdditionalCutPlaneData == null!)
		{
			AdditionalCutPlaneData = new Dictionary<(int, ToothPlaneType), AdditionalData>();
		}

		if (FiposRxDataList == null!)
		{
			FiposRxDataList = [];
		}
	}

    [Serializable]
    public record AdditionalData
    {
        public double? Zoom { get; set; }

        public Matrix4? ViewMatrix { get; set; }
    }
}
