using System;
using System.Globalization;
using System.Text.RegularExpressions;
using DentalConfig.Extensions;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

/// <summary>
/// Parses and orders "major.minor" version strings, comparing major first and minor only on a tie.
/// For example, 2.10 is greater than 2.9 because 10 &gt; 9.
/// </summary>
public record struct NiriFileVersion(int Major, int Minor) : IComparable<NiriFileVersion>
{
	public static NiriFileVersion? FromString(string? str)
	{
		if (str.IsNullOrEmpty())
		{
			return null;
		}
		// The pattern rejects leading zeros, signs, whitespace and a third component, so "01.2" or
		// "1.2.3" returns null. A component too large for int makes int.Parse throw instead.
		Match match = Regex.Match(str, "^(?<major>0|[1-9]\\d*)\\.(?<minor>0|[1-9]\\d*)$");
		if (!match.Success)
		{
			return null;
		}
		return new NiriFileVersion(int.Parse(match.Groups["major"].ValueSpan, NumberStyles.None), int.Parse(match.Groups["minor"].ValueSpan, NumberStyles.None));
	}

	public int CompareTo(NiriFileVersion other)
	{
		int majorComparison = Major.CompareTo(other.Major);
		if (majorComparison != 0)
		{
			return majorComparison;
		}
		return Minor.CompareTo(other.Minor);
	}
}
