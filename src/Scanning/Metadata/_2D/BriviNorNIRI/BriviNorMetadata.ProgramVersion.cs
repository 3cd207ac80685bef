/*
 * Parses a scanner program-version string into a scanner type and a four-part version. The type
 * comes from the first configured regex that matches, and the version from a dotted four-number
 * suffix. If either step fails, its default is kept: Unknown for the type, null for the version.
 */
using DentalConfig;
using DentalConfig.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

public record struct ScannerProgramVersion(ScannerType Type, Version Version)
{
	public static ScannerProgramVersion FromString(string programVersion)
	{
		var programNames = new List<(ScannerType Type, string Regex)>
		{
			(ScannerType.BriviNorRTH, Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_briviNorRth),
			(ScannerType.Angie, Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_ProgramVersionRegex_Angie),
		};
		var res = new ScannerProgramVersion
		{
			Type = ScannerType.Unknown,
			Version = null,
		};
		// A null or empty string returns Unknown with a null Version.
		if (programVersion.IsNullOrEmpty())
			return res;
		foreach (var programName in programNames)
		{
			var (scannerType, regex) = programName;
			// The list is checked in order (BriviNorRTH, then Angie) and the first match wins.
			if (Regex.IsMatch(programVersion, regex))
			{
				res.Type = scannerType;
				break;
			}
		}
		var matchVersion = Regex.Match(programVersion, @"(0|[1-9]\d*)\.(0|[1-9]\d*)\.(0|[1-9]\d*)\.(0|[1-9]\d*)$");
		if (matchVersion.Success)
		{
			try
			{
				res.Version = new Version(
					int.Parse(matchVersion.Groups[1].ValueSpan, NumberStyles.None),
					int.Parse(matchVersion.Groups[2].ValueSpan, NumberStyles.None),
					int.Parse(matchVersion.Groups[3].ValueSpan, NumberStyles.None),
					int.Parse(matchVersion.Groups[4].ValueSpan, NumberStyles.None)
				);
			}
			catch (Exception ex)
			{
				// A part too large for an int throws OverflowException, which is reported here;
				// Type stays as found and Version stays null.
				ErrorReporting.HandleException(ex, true, $"Program version: {programVersion}");
			}
		}

		return res;
	}
}
