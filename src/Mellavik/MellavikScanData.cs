/*
 * Parses the sorted raw entries of an upper and a lower jaw into MellavikJaw objects.
 * MellavikReader.SortMellavikData fills the three raw lists. GetUpperJaw and GetLowerJaw parse
 * their list on demand, and DeserializeBothJaws stores the results so later calls return those
 * same objects. GetJawFromRawData first looks up per-tooth files for sixteen numbered tooth slots,
 * then the jaw-wide scan, trim images and JSON files, each found by a substring of its path.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor.Mellavik;

public class MellavikScanData
{
    internal List<MellavikRawData> UpperJaw = new();

    internal List<MellavikRawData> LowerJaw = new();

    internal List<MellavikRawData> Other = new();

    /// <summary>
    /// Stay null until DeserializeBothJaws runs; before that, each getter call parses the raw list
    /// again and returns a new MellavikJaw.
    /// </summary>
    private MellavikJaw? _upper;
    private MellavikJaw? _lower;

    public MellavikJaw? GetUpperJaw()
    {
        if (_upper != null) return _upper;

        return GetJawFromRawData(UpperJaw);
    }

    public MellavikJaw? GetLowerJaw()
    {
        if (_lower != null) return _lower;

        return GetJawFromRawData(LowerJaw);
    }

    public void DeserializeBothJaws()
    {
        _upper = GetUpperJaw();
        _lower = GetLowerJaw();
    }

    private MellavikJaw? GetJawFromRawData(List<MellavikRawData> raw)
    {
        var jaw = new MellavikJaw();

        // Slot 1 is named "tooth" and slots 2 to 16 are "tooth~2" to "tooth~16". Because every
        // "tooth~N" path also contains "tooth", the slot-1 queries below add !Contains("tooth~")
        // so they do not pick up files of other slots. Tooth path matching is case-sensitive,
        // unlike the jaw-wide lookups further down.
        for (var i = 1; i <= 16; i++)
        {
            var name = i == 1 ? "tooth" : $"tooth~{i}";

            if (raw.Any(t => t.Id.Contains(name)))
            {
                // "line_around_tooth.json" also ends in "tooth.json", so without the second test
                // slot 1 could take the outline file as its setup file.
                var setup_json = raw.FirstOrDefault(s => s.Id.EndsWith(name + ".json") && !s.Id.EndsWith("line_around_tooth.json"));
                var stl_shape_supportingBin = raw
                    .Where(t => t.Id.Contains(name) && (i > 1 || !t.Id.Contains("tooth~")))
                    .FirstOrDefault(s => s.Id.EndsWith("shape.ply") && !s.Id.Contains("qedge")); //Hint: This is in fact for gingiva support and not relevant
                var json_lineAroundTooth = raw
                    .Where(t => t.Id.Contains(name) && (i > 1 || !t.Id.Contains("tooth~")))
                    .FirstOrDefault(s => s.Id.EndsWith("line_around_tooth.json"));
                // A shape.ply whose path contains "qedge" becomes DesignerShape, and one without
                // it becomes Shape; if several match, the first in list order wins.
                var stl_shape_designer = raw
                    .Where(t => t.Id.Contains(name) && (i > 1 || !t.Id.Contains("tooth~")))
                    .FirstOrDefault(s => s.Id.EndsWith("shape.ply") && s.Id.Contains("qedge"));

                // A slot contributes a tooth only when its setup JSON exists and parses; the shape
                // and outline files of a slot without one are ignored.
                if (setup_json != null)
                {
                    var setup_container = MellavikTooth.MellavikToothDeserializer.Deserialize(setup_json.Data);

                    if (setup_container != null)
                    {
                        // Missing crown or root centres become Vec3.NaN rather than the origin,
                        // and the tooth number comes from the JSON uniqueId through I18nProvider.
                        var tooth = new MellavikTooth
                        {
                            ToothNumber = I18nProvider.GetToothNumberFDI(setup_container.UniqueId),
                            CrownCenter = setup_container.CrownCenter?.ToVec3() ?? Vec3.NaN,
                            DesignerShape = stl_shape_designer?.Data
                        };

                        if (json_lineAroundTooth != null)
                        {
                            tooth.LineAroundTooth = MellavikLineAroundTooth.Deserialize(json_lineAroundTooth.Data);
                        }

                        tooth.RootCenter = setup_container.RootCenter?.ToVec3() ?? Vec3.NaN;
                        tooth.Shape = stl_shape_supportingBin?.Data;
                        tooth.ExtractionStage = setup_container.ExtractionStage;

                        jaw.Teeth.Add(tooth);
                    }
                }
            }
        }

        // The jaw scan stays as the raw buffer and is rewound, because OpenZip left it positioned
        // at its end.
        jaw.JawScan = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("jaw_scan/shape.ply"))?.Data;
        if (jaw.JawScan != null) jaw.JawScan.Position = 0;

        // "jaw_quarter_trim_info~2/" does not contain "jaw_quarter_trim_info/", because "~2" comes
        // before the slash, so the two quarter lookups cannot pick the same image. The first .jpg
        // found in each folder is used.
        var firstQ = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("jaw_quarter_trim_info/") && t.Id.ToLowerInvariant().EndsWith(".jpg"))?.Data;
        if (firstQ != null)
        {
            // Rewound so that Image.FromStream decodes from the start of the buffer.
            firstQ.Position = 0;
            // The image is disposed after MellavikJawQuarterInfo is built, so that constructor must
            // copy whatever it needs.
            using var firstQimg = Image.FromStream(firstQ);
            jaw.JawFirstQuarterTrim = new MellavikJawQuarterInfo(firstQimg);
        }

        var secondQ = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("jaw_quarter_trim_info~2/") && t.Id.ToLowerInvariant().EndsWith(".jpg"))?.Data;
        if (secondQ != null)
        {
            secondQ.Position = 0;
            using var secondQimg = Image.FromStream(secondQ);
            jaw.JawSecondQuarterTrim = new MellavikJawQuarterInfo(secondQimg);
        }

        // The remaining jaw-wide JSON files are optional: each is rewound before its deserializer
        // runs, and its property stays unset when the file is absent.
        var json_baseline = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("base_line.json"))?.Data;
        if (json_baseline != null)
        {
            json_baseline.Position = 0;
            jaw.BaseLine = MellavikBaseline.Deserialize(json_baseline);
        }

        var json_gingivaParams = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("gingiva_surface_params.json"))?.Data;
        if (json_gingivaParams != null)
        {
            json_gingivaParams.Position = 0;
            jaw.GingivaParams = MellavikGingivaParams.Deserialize(json_gingivaParams);
        }

        var json_origAxConv = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("original_axis_converter.json"))?.Data;
        if (json_origAxConv != null)
        {
            json_origAxConv.Position = 0;
            jaw.OriginalConverter = MellavikOriginalAxisConverter.Deserialize(json_origAxConv);
        }

        return jaw;
    }
}
