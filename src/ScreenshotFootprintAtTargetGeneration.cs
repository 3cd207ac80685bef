/*
 * Serializable record of a set of export-target flags and a map of generation times per target;
 * the constructor leaves that map null.
 */
using System;
using System.Collections.Generic;

namespace EvreNor
{
  [Serializable]
  public class ScreenshotFootprintAtTargetGeneration
  {
    public Dictionary<ScreenshotItemInformation.ScreenshotExportTargets, DateTime> TimeAtTargetGeneration;
    public ScreenshotItemInformation.ScreenshotExportTargets ExportTargets { get; set; }
    public ScreenshotFootprintAtTargetGeneration()
    {
    }
  }
}
