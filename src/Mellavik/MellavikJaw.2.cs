/*
 * Defines the data model of a jaw and the JSON-mapped types its parts use. A jaw holds its teeth,
 * baseline, gingiva parameters, two quarter trim photos, an axis converter and the jaw scan
 * stream. Points arrive as objects with x, y and z, nested under a translations object keyed "0".
 * They become Vec3 values through ToVec3 calls that chain from the outer wrapper down to
 * MellavikPoint. Both Deserialize methods here read a whole stream as text and map it with
 * Json.NET.
 */
using DentalBaseDotNet;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace EvreNor.Mellavik
{
    public class MellavikJaw
    {
        public List<MellavikTooth> Teeth = new();

        public MellavikBaseline              BaseLine;
        public MellavikGingivaParams         GingivaParams;
        public MellavikJawQuarterInfo        JawFirstQuarterTrim;
        public MellavikJawQuarterInfo        JawSecondQuarterTrim;
        public MellavikOriginalAxisConverter OriginalConverter;
        public MemoryStream                JawScan;
    }

    public class MellavikJawQuarterInfo
    {
        public System.Drawing.Image PatientPhoto { get; }

        public MellavikJawQuarterInfo(Image bitmap)
        {
            PatientPhoto = bitmap;
        }
    }

    public class MellavikTranslations
    {
        // ReSharper disable once IdentifierTypo
        [JsonProperty("0")]
        public MellavikPoint Point { get; set; }

        /// <summary>
        /// Throws if the "0" entry was missing from the JSON, since Point is then null.
        /// </summary>
        public Vec3 ToVec3() => Point.ToVec3();
    }

    public class MellavikPointWithTranslation
    {
        [JsonProperty("translations")]
        public MellavikTranslations Translations { get; set; }

        /// <summary>
        /// A missing translations object yields Vec3.NaN instead of throwing. A translations object
        /// without a "0" entry still throws in MellavikTranslations.ToVec3.
        /// </summary>
        public Vec3 ToVec3() => (Translations?.ToVec3()) ?? Vec3.NaN;
    }

    public class MellavikLabial
    {
        [JsonProperty("points")]
        public List<MellavikPointWithTranslation> Points;
    }

    public class MellavikLingual
    {
        [JsonProperty("points")]
        public List<MellavikPointWithTranslation> Points;
    }

    public class MellavikLineAroundTooth
    {
        [JsonProperty("labial")]
        public MellavikLabial Labial;

        [JsonProperty("lingual")]
        public MellavikLingual Lingual;

        public static MellavikLineAroundTooth Deserialize(MemoryStream json)
        {
            // Rewinds first, so a stream that was just written to is read from its start.
            json.Position = 0;
            var result = JsonConvert.DeserializeObject<MellavikLineAroundTooth>(new StreamReader(json).ReadToEnd());
            return result;
        }
    }

    public class MellavikOriginalAxisConverter
    {
        [JsonProperty("scaleTransform")]
        public MellavikScaleTransform ScaleTransform;

        public class Translation
        {
        }

        public class Rotation
        {
            [JsonProperty("w")]
            public double W;

            [JsonProperty("y")]
            public double Y;
        }

        public class Transform
        {
            [JsonProperty("translation")]
            public Translation Translation;

            [JsonProperty("rotation")]
            public Rotation Rotation;
        }

        public class MellavikScaleTransform
        {
            [JsonProperty("transform")]
            public Transform Transform;

            [JsonProperty("scale")]
            public double Scale;
        }

        public static MellavikOriginalAxisConverter Deserialize(Stream json)
        {
            // Unlike MellavikLineAroundTooth.Deserialize, this reads from the stream's current
            // position without rewinding.
            var result = JsonConvert.DeserializeObject<MellavikOriginalAxisConverter>(new StreamReader(json).ReadToEnd());
            return result;
        }
    }

    public class MellavikPoint
    {
        [JsonProperty("x")]
        public double X { get; set; }

        [JsonProperty("y")]
        public double Y { get; set; }

        [JsonProperty("z")]
        public double Z { get; set; }

        public Vec3 ToVec3()
        {
            return new Vec3(X, Y, Z);
        }
    }

    public class MellavikRawData
    {
        public string          Id   = "";
        /// <summary>
        /// Id and Data start as an empty string and an empty stream, not null.
        /// </summary>
        public MemoryStream Data = new();
    }
}
