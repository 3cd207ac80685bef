/*
 * Keeps one shared, lazily loaded collection of proportion guides read from an XML file in the
 * configuration folder, and writes it back to that same file on Save. Each guide holds a list of
 * lines given by a distance, plus a name built from a translated and an untranslated part. Save
 * goes through Library, so reading the file always happens before the writer opens it.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml.Serialization;

namespace EvreNor.SmileDesign
{
    [XmlRoot("ProportionGuideLibrary")]
    public class ProportionGuideLibrary : ObservableCollection<ProportionGuideLibrary.ProportionGuide>
    {
        /// <summary>
        /// Null until Library is first read; nothing resets it afterwards, so later changes to the
        /// file are not reread.
        /// </summary>
        private static ProportionGuideLibrary _instance;

        public static ProportionGuideLibrary Library
        {
            get
            {
                if (_instance == null)
                {
                    try
                    {
                        string filePath = ConfigBase.ApplicationSettings.ConfigDir + "\\smiledesign-proportionguide.xml";
                        XmlSerializer serializer = new XmlSerializer(typeof(ProportionGuideLibrary));
                        using (var reader = new System.Xml.XmlTextReader(filePath))
                        {
                            // Turns off resolving of external resources, such as DTDs or entities,
                            // referenced by the file.
                            reader.XmlResolver = null;
                            _instance = serializer.Deserialize(reader) as ProportionGuideLibrary;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure, such as a missing or malformed file, leaves an empty
                        // library that is cached like a loaded one, so a later Save writes an
                        // empty list to the file.
                        _instance = new ProportionGuideLibrary();
                    }
                }
                return _instance;
            }
        }

        public static void Save()
        {
            string filePath = ConfigBase.ApplicationSettings.ConfigDir + "\\smiledesign-proportionguide.xml";
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Maps the empty prefix to the empty namespace so the output carries no xsi or xsd
            // declarations.
            ns.Add(string.Empty, string.Empty);

            XmlSerializer serializer = new XmlSerializer(typeof(ProportionGuideLibrary));
            // Library first loads the file if nothing has been loaded yet, before the writer opens it.
            ProportionGuideLibrary library = Library;
            using (var writer = new System.Xml.XmlTextWriter(filePath, Encoding.UTF8))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.IndentChar = '\t';
                writer.Indentation = 1;

                // Serializes the library obtained above.
                serializer.Serialize(writer, library, ns);
            }
        }

        [Serializable]
        public class ProportionGuide
        {
            public List<Line> Lines;

            ProportionGuide()
            {
                Lines = new List<Line>();
            }

            /// <summary>
            /// Not serialized, since it has only a getter. With TranslatedNamePart "A" and
            /// UntranslatedNamePart "B" it gives the translation of "A" followed by " - B"; with
            /// neither part set it gives an empty string.
            /// </summary>
            public string Name
            {
                get
                {
                    if (!string.IsNullOrEmpty(TranslatedNamePart) && !string.IsNullOrEmpty(UntranslatedNamePart))
                    {
                        return ConfigBase.Translation[TranslatedNamePart] + " - " + UntranslatedNamePart;
                    }

                    if (!string.IsNullOrEmpty(TranslatedNamePart))
                    {
                        return ConfigBase.Translation[TranslatedNamePart];
                    }

                    if (!string.IsNullOrEmpty(UntranslatedNamePart))
                    {
                        return UntranslatedNamePart;
                    }

                    return "";
                }
            }

            public string TranslatedNamePart { get; set; }
            public string UntranslatedNamePart { get; set; }

            [Serializable]
            public class Line
            {
                [XmlAttribute] public double Distance;

                public Line()
                {
                    Distance = 0f;
                }

                public Line(double distanceToCenter)
                {
                    Distance = distanceToCenter;
                }
            }
        }
    }
}
