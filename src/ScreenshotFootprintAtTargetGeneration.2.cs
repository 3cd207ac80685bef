using System;
using System.Collections.Generic;

namespace EvreNor
{
	[Serializable]
	public class ScreenshotFootprintAtTargetGeneration
	{
		/// <summary>
		/// Public field that may be null; writers must create it before adding times.
		/// </summary>
		public Dictionary<ScreenshotItemInformation.ScreenshotExportTargets, DateTime> TimeAtTargetGeneration;

		/// <summary>
		/// Indicates for which 3rd party tools or export targets this screenshot is used.
		/// </summary>
		public ScreenshotItemInformation.ScreenshotExportTargets ExportTargets { get; set; }
	}
}
