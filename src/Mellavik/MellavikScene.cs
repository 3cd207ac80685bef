/*
 * Keeps the raw entries of an upper and a lower jaw in public lists and turns them into
 * MellavikJaw objects on request. GetUpperJaw and GetLowerJaw hand their list to GetJawFromRawData
 * on every call, so each call decodes the JSON and images again and returns a fresh jaw. Parsing
 * runs in two passes: tooth slots 1 to 16 matched by case-sensitive path names, then jaw-wide
 * files matched by lowercased paths.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor.Mellavik;

/// <summary>
/// Same jaw parsing as MellavikScanData but without caching, and without the gingiva parameters or
/// the axis converter.
/// </summary>
public class MellavikScene
{
    //All parts
    public List<MellavikRawData> UpperJaw = new();

    public List<MellavikRawData> LowerJaw = new();

    public List<MellavikRawData> Other = new();

    public MellavikJaw GetUpperJaw()
    {
        return GetJawFromRawData(UpperJaw);
    }

    public MellavikJaw? GetLowerJaw()
    {
        return GetJawFromRawData(LowerJaw);
    }

    private MellavikJaw? GetJawFromRawData(List<MellavikRawData> raw)
    {
        var jaw = new MellavikJaw();

        // Slot 1 is named "tooth" and slots 2 to 16 "tooth~N". Because "tooth" is part of every
        // one of these names, the slot-1 filters below exclude paths containing "tooth~". For
        // example, "tooth~5/shape.ply" is found for slot 5 but rejected for slot 1.
        for (var i = 1; i <= 16; i++)
        {
            var name = i == 1 ? "tooth" : $"tooth~{i}";

            if (raw.Any(t => t.Id.Contains(name)))
            {
                // The extra EndsWith test keeps "line_around_tooth.json", which also ends in
                // "tooth.json", from being read as the setup file of slot 1.
                var setup_json = raw.FirstOrDefault(s => s.Id.EndsWith(name + ".json") && !s.Id.EndsWith("line_around_tooth.json"));

                var stl_shape_supportingBin = raw
                    .Where(t => t.Id.Contains(name) && (i > 1 || !t.Id.Contains("tooth~")))
                    .FirstOrDefault(s => s.Id.EndsWith("shape.ply") && !s.Id.Contains("qedge")); //Hint: This is in fact for gingiva support and not relevant

                var json_lineAroundTooth = raw
                    .Where(t => t.Id.Contains(name) && (i > 1 || !t.Id.Contains("tooth~")))
                    .FirstOrDefault(s => s.Id.EndsWith("line_around_tooth.json"));

                // Of a slot's shape.ply files, the one whose path contains "qedge" becomes
                // DesignerShape and the other becomes Shape; if several match, the first in list
                // order wins.
                var stl_shape_designer = raw
                    .Where(t => t.Id.Contains(name) && (i > 1 || !t.Id.Contains("tooth~")))
                    .FirstOrDefault(s => s.Id.EndsWith("shape.ply") && s.Id.Contains("qedge"));

                // Without a parsable setup JSON the slot is skipped, even when its shape files are
                // present.
                if (setup_json != null)
                {
                    var setup_container = MellavikTooth.MellavikToothDeserializer.Deserialize(setup_json.Data);

                    if (setup_container != null)
                    {
                        var tooth = new MellavikTooth
                        {
                            ToothNumber = I18nProvider.GetToothNumberFDI(setup_container.UniqueId),
                            CrownCenter = setup_container.CrownCenter?.ToVec3() ?? Vec3.NaN,
                            DesignerShape = stl_shape_designer?.Data
                        };

                        if (json_lineAroundTooth != null)
                        {
                            tooth.LineAroundTooth =
                                MellavikLineAroundTooth.Deserialize(json_lineAroundTooth.Data);
                        }

                        // A centre missing from the JSON stays Vec3.NaN, so it can be told apart
                        // from a real position at the origin.
                        tooth.RootCenter = setup_container.RootCenter?.ToVec3() ?? Vec3.NaN;
                        tooth.Shape = stl_shape_supportingBin?.Data;
                        tooth.ExtractionStage = setup_container.ExtractionStage;

                        jaw.Teeth.Add(tooth);
                    }
                }
            }
        }

        // Lookups from here on lowercase the Id first, so "Jaw_Scan/Shape.ply" is matched as well.
        jaw.JawScan = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("jaw_scan/shape.ply"))?.Data;
        if (jaw.JawScan != null) jaw.JawScan.Position = 0; //back to Index 0

        // The "~2" before the slash keeps the second-quarter folder from matching this
        // first-quarter pattern. Each image buffer is rewound before decoding, because
        // Image.FromStream reads from the current position.
        var firstQ = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("jaw_quarter_trim_info/") && t.Id.ToLowerInvariant().EndsWith(".jpg"))?.Data;
        if (firstQ != null)
        {
            firstQ.Position = 0;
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

        // The base line JSON is rewound before it is deserialized, like the buffers above.
        var json_baseline = raw.FirstOrDefault(t => t.Id.ToLowerInvariant().Contains("base_line.json"))?.Data;
        if (json_baseline != null)
        {
            json_baseline.Position = 0;
            jaw.BaseLine = MellavikBaseline.Deserialize(json_baseline);
        }

        return jaw;
    }
}
