/*
 * Converts AntagonistType to and from strings and accepts names that the enum doesn't define.
 * Unknown names are assigned negative enum values and recorded in two static maps, which all
 * callers share under one lock. The maps let the original text be written back and let unknown
 * values be classified later by prefix or suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;

namespace EvreNor
{
    public static class AntagonistTypeExtensionMethods
    {


        /// <summary>
        /// True for defined members whose name starts with "Articulator", and for unknown values
        /// whose original text starts with it.
        /// </summary>
        public static bool IsArticulatorType(this AntagonistType t)
        {
            if (IsUnknownArticulator(t)) { return true; }
            if (t.ToString().StartsWith("Articulator")) { return true; }
            return false;
        }

        public static bool IsOkklusalAxisMatchesZAxis(this AntagonistType t)
        {
            if (t == AntagonistType.DigitalImpressionScan) { return false; }
            return true;
        }

        /// <summary>
        /// Negative values are treated as unknown names; ConvertFromString assigns them starting at
        /// -1000.
        /// </summary>
        public static bool IsUnkownParameter(this AntagonistType Type)
        {
            return ((int)Type < 0);
        }
        public static bool IsUnknownArticulator(this AntagonistType Type)
        {
            return Type.IsUnkownParameter() && ((string)GetOriginalUnknownParameterName(Type)).StartsWith("Articulator");
        }
        public static bool IsUnknownDigitalImpressionScan(this AntagonistType Type)
        {
            return Type.IsUnkownParameter() && ( ((string)GetOriginalUnknownParameterName(Type)).StartsWith("DigitalImpressionScan") ||
                ((string)GetOriginalUnknownParameterName(Type)).EndsWith("DigitalImpressionScan"));
        }
        public static bool IsUnknownRegisteredJawScan(this AntagonistType Type)
        {
            return Type.IsUnkownParameter() && (((string)GetOriginalUnknownParameterName(Type)).StartsWith("RegisteredJaw") ||
            ((string)GetOriginalUnknownParameterName(Type)).EndsWith("RegisteredJaws"));
        }
        /// <summary>
        /// Returns the text an unknown value was created from, or the enum name for values that
        /// were never mapped.
        /// </summary>
        public static string GetOriginalUnknownParameterName(this AntagonistType Type)
        {
            lock (UnknownParameterAfterDeserializationMap)
            {
                if (UnknownParameterAfterDeserializationMapInverse.TryGetValue(Type, out string original))
                {
                    return original;
                }
                return Type.ToString();
            }
        }

        /// <summary>
        /// Null or empty input gives Undefined. Text accepted by Enum.TryParse, including numeric
        /// strings, is returned directly. Text of the form "a=b" gives a's type if a is known and
        /// b's type otherwise, though an unknown a is still registered. Any other text reuses or
        /// creates a mapping and is logged as a warning on every call.
        /// </summary>
        public static AntagonistType ConvertFromString(string value)
        {
            if (string.IsNullOrEmpty(value)) { return AntagonistType.Undefined; }


            if (!Enum.TryParse(value, out AntagonistType t))
            {
                lock (UnknownParameterAfterDeserializationMap)
                {
                    if (!UnknownParameterAfterDeserializationMap.TryGetValue(value, out AntagonistType Type))
                    {
                        if (value.Contains("="))
                        {
                            string[] parts = value.Split('=');
                            string name_t = parts[0];
                            string name_s = parts[1];
                            // This recursive call takes the same lock again, which Monitor allows
                            // on the thread that already holds it.
                            AntagonistType type_t = ConvertFromString(name_t);
                            if (type_t.IsUnkownParameter()) { return ConvertFromString(name_s); }
                            else { return type_t; }
                        }
                        else
                        {
                            // Values count down from -1000: the first unknown name gets -1000, the
                            // second -1001, and so on. The lock makes sure each number goes to a
                            // single name.
                            var next = (AntagonistType)(-UnknownParameterAfterDeserializationMap.Count - 1000);
                            UnknownParameterAfterDeserializationMap[value] = next;
                            Type = next;
                            UnknownParameterAfterDeserializationMapInverse[next] = value;
                        }
                    }
                    System.Diagnostics.Trace.WriteLine("AntagonistTypeXML error deserializing Type=" + value + " mapping to " + Type.ToString());
                    Console.WriteLine("AntagonistTypeXML error deserializing Type=" + value + " mapping to " + Type.ToString());
                    ErrorReporting.AddSessionEvent("UnknownAntagonistTypeWarning(" + value + "->" + Type.ToString() + ")");
                    return Type;
                }
            }

            return t;
        }

        /// <summary>
        /// Reverses the mapping by scanning the forward map, so unknown values are written back as
        /// their original text. All other values use the enum name.
        /// </summary>
        public static string ConvertToString(AntagonistType Type)
        {
            lock (UnknownParameterAfterDeserializationMap)
            {
                if ((int)Type < 0)
                {
                    foreach (var k in UnknownParameterAfterDeserializationMap.Keys)
                    {
                        if (UnknownParameterAfterDeserializationMap[k] == Type)
                        {
                            return k;
                        }
                    }
                }
            }
            return Type.ToString();
        }

        /// <summary>
        /// Both maps are filled together under a lock on the forward map, so each is kept as the
        /// inverse of the other.
        /// </summary>
        static Dictionary<string, AntagonistType> UnknownParameterAfterDeserializationMap = new Dictionary<string, AntagonistType>();
        static Dictionary<AntagonistType, string> UnknownParameterAfterDeserializationMapInverse = new Dictionary<AntagonistType, string>();
    }
}
