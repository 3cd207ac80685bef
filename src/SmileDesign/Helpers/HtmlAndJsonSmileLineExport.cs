/*
 * Defines smile-line data that maps to JSON through Newtonsoft attributes with lower-camel names.
 * CloneDeep copies the nested lists and child objects, so the clone can be edited without changing
 * the original. ConvertAnglesFromDegToRad converts the three rotation angles once, guarded by a
 * flag that is left out of JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
    [System.Serializable]
    public class SmileLines
    {
        [JsonProperty("eyes")] public List<List<double>> Eyes { get; set; }
        [JsonProperty("midlineRotation")] public double MidlineRotation { get; set; }
        [JsonProperty("interCanineWidth")] public double InterCanineWidth { get; set; }
        [JsonProperty("lateralCentralRatio")] public double LateralCentralRatio { get; set; }
        [JsonProperty("canineLateralRatio")] public double CanineLateralRatio { get; set; }
        [JsonProperty("widthHeightCentralRatio")] public double WidthHeightCentralRatio { get; set; }
        [JsonProperty("gingivaCurveRotation")] public double GingivaCurveRotation { get; set; }
        [JsonProperty("smileCurveRotation")] public double SmileCurveRotation { get; set; }
        [JsonProperty("widgetCenter")] public List<double> WidgetCenter { get; set; }
        [JsonProperty("widgetShift")] public double WidgetShift { get; set; }
        [JsonProperty("controls")] public Controls Controls { get; set; }
        [JsonProperty("smileCurveHeight")] public List<double> SmileCurveHeight { get; set; }
        [JsonProperty("gingivaCurveHeight")] public List<double> GingivaCurveHeight { get; set; }
        [JsonProperty("supportLine")] public SupportLine SupportLine { get; set; }
        [JsonProperty("faceRectangle")] public List<List<double>> FaceRectangle { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        /// <summary>
        /// Ignored by JSON, so a deserialized instance starts with false and its angles count as
        /// degrees until converted.
        /// </summary>
        [JsonIgnore] private bool IsAnglesInRad { get; set; } = false;

        public SmileLines CloneDeep()
        {
            // MemberwiseClone copies the numbers and the Version string; the lines below replace
            // every list and child object so none is shared.
            var clone = (SmileLines) this.MemberwiseClone();
            // Copies each inner list too; CloneDeep expects every list and child member to be set,
            // and a null one makes it throw.
            clone.Eyes = Eyes.Select(list => new List<double>(list)).ToList();
            clone.Controls = Controls.CloneDeep();
            clone.SupportLine = SupportLine.CloneDeep();
            clone.WidgetCenter = new List<double>(WidgetCenter);
            clone.SmileCurveHeight = new List<double>(SmileCurveHeight);
            clone.GingivaCurveHeight = new List<double>(GingivaCurveHeight);
            clone.FaceRectangle = FaceRectangle.Select(list => new List<double>(list)).ToList();
            clone.IsAnglesInRad = IsAnglesInRad;
            return clone;
        }

        /// <summary>
        /// Safe to call repeatedly: 90 becomes about 1.5708 on the first call, and later calls
        /// return early. SupportLine.Angle and the ratios are left unchanged.
        /// </summary>
        public void ConvertAnglesFromDegToRad()
        {
            if (IsAnglesInRad)
                return;

            SmileCurveRotation = Conversions.DegToRad(SmileCurveRotation);
            GingivaCurveRotation = Conversions.DegToRad(GingivaCurveRotation);
            MidlineRotation = Conversions.DegToRad(MidlineRotation);

            IsAnglesInRad = true;
        }
    }

    [System.Serializable]
    public class SupportLine
    {
        [JsonProperty("positionY")] public double PositionY { get; set; }
        [JsonProperty("angle")] public double Angle { get; set; }

        /// <summary>
        /// SupportLine holds only doubles, so a memberwise copy is already a full deep copy.
        /// </summary>
        public SupportLine CloneDeep()
        {
            return (SupportLine) this.MemberwiseClone();
        }
    }
}
