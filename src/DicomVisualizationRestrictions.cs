/*
 * Provides 16-bit visualization-mode masks. In each mask a set bit n disables mode n, matching
 * DicomScan.IsModeDisabled's test of 1 << mode. Each mask starts from all sixteen bits set and
 * clears with XOR the modes that stay allowed.
 */
using System.Diagnostics;

namespace EvreNor
{
	public static class DicomVisualizationRestrictions
	{
		/// <summary>
		/// Writes a trace line once, when the class is first used.
		/// </summary>
		static DicomVisualizationRestrictions()
		{
			Trace.WriteLine("DicomVisualizationRestrictions.StaticConstructor has been run.");
		}

		/// <summary>
		/// No bit set, so no mode is disabled.
		/// </summary>
		public static int NoRestrictions => 0;

		/// <summary>
		/// 0xFFFF with bits 0, 3 and 4 cleared gives 0xFFE6, so only modes 0, 3 and 4 remain
		/// usable.
		/// </summary>
		public static int BoneDensityReferenceDefinitionProcessorRestrictions =>
			((1 << 16) - 1) ^ (1 << 0) ^ (1 << 3) ^ (1 << 4);

		public static int BoneDensityReferenceDefinitionProcessorThresholdRestrictions
			=> ((1 << 16) - 1) ^ (1 << 0) ^ (1 << 10);

		public static int RegisterDicomProcessorRestrictions => ((1 << 16) - 1) ^ (1 << 0) ^ (1 << 3) ^ (1 << 4);

		public static int RegisterDicomToDicomProcessorRestrictions =>
			((1 << 16) - 1) ^ (1 << 0) ^ (1 << 1) ^ (1 << 3) ^ (1 << 4) ^ (1 << 7);

		/// <summary>
		/// Subtraction binds tighter than XOR, so this is 0xFFFF ^ 0x281; that clears bits 0, 7 and
		/// 9 and gives 0xFD7E.
		/// </summary>
		public static int JawRidgeDefinitionProcessorRestrictions => (1 << 16) - 1 ^ 0x281;

		public static int ImplantPositioningProcessorRestrictions => (1 << 16) - 1 ^ (1 << 0) ^ (1 << 3) ^ (1 << 4);

		public static int LoadBridgeModelsForBackwardPlanningProcessorRestrictions =>
			(1 << 16) - 1 ^ (1 << 0) ^ (1 << 3) ^ (1 << 4);

		public static int CorrectPlacementForBackwardPlanningProcessorRestrictions =>
			(1 << 16) - 1 ^ (1 << 0) ^ (1 << 3) ^ (1 << 4);

		public static int DeleteImplantProcessorRestrictions => (1 << 16) - 1 ^ (1 << 0) ^ (1 << 1) ^ (1 << 3) ^ (1 << 4);

		public static int DicomSegmentationProcessorRestrictions
			=> ((1 << 16) - 1) ^ (1 << 0) ^ (1 << 3) ^ (1 << 10) ^ (1 << 13) ^ (1 << 14);
	}
}
