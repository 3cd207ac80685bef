#pragma warning disable 1591

using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace EvreNor.SyriBex.Model
{
    /// <summary>
    /// JsonStringEnumConverter makes System.Text.Json read and write the member name, such as
    /// "InitialPlan", instead of its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum VideoSelection
    {
        No = 0,
        InitialPlan = 1,
        AlignmentPlan = 2,
        InitialAndAlignment = 3,
    }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum PhotoSelection
    {
        No = 0,
        InitialPlan = 1,
        AlignmentPlan = 2,
        InitialAndAlignment = 3,
    }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ReportSelection
    {
        /// <summary>
        /// Yes is 0, so an unset ReportSelection means Yes.
        /// </summary>
        Yes = 0,
        No = 1,
    }

    /// <summary>
    /// With no converter attribute, System.Text.Json writes ArchType and Gender as numbers; Lower,
    /// for example, becomes 2.
    /// </summary>
    public enum ArchType
    {
        Both = 0,
        Upper = 1,
        Lower = 2,
    }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ToothIntegrity
    {
        Residual = 0,
        PreviouslyReconstructed = 1,// moeglicherweise ohne Scan
        ReplacementPlanned = 2, //rekonstruktive Planung
        MissingOmit = 3,
        RestorativePlanned = 4, //alle restaurativen (Cr, Br, Regulaere Veneers, Inlays, Prothesen, Implantat keine Schiene) Massnahmen,
    }
    public enum Gender
    {
        NotSpecified = 0,
        Male = 1,
        Female = 2,
        Other = 3,
        Declined = 4
    }
}


#pragma warning restore 1591
