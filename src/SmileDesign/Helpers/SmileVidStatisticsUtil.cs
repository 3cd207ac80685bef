/*
 * Logs a SmileVid usage statistic named SmileVid_<caller>_<action>. The compiler fills in the
 * calling member's name, and a null action becomes UnknownAction. For example, action Play from
 * method Start logs SmileVid_Start_Play.
 */
using System.Runtime.CompilerServices;

namespace EvreNor.SmileDesign.Helpers;

/// <summary>
/// Helper class to support statistic logging in SmileVid
/// </summary>
public static class SmileVidStatisticsUtil
{
    public static void StatisticLogsUsage(string? action, [CallerMemberName] string callerFunc = "StatisticsLogsUsage")
    {
        action ??= "UnknownAction";
        string statisticsUsageMessage = "SmileVid";
        statisticsUsageMessage += "_" + callerFunc + "_" + action;
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage(statisticsUsageMessage);
    }
}
