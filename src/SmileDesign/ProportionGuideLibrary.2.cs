/*
 * Keeps one shared, lazily loaded collection of smile-design proportion guides that is read from
 * and written back to one XML file under the library directory. Each guide holds a list of lines,
 * each with a distance, and builds its display name from a translated part and an untranslated
 * part. Library loads the file on first access and caches the instance, so later edits to that
 * collection are what Save writes out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace EvreNor.SmileDesign
{
    [XmlRoot("ProportionGuideLibrary")]
    public class ProportionGuideLibrary : ObservableCollection<ProportionGuideLibrary.ProportionGuide>
    {
        #region Fields
        private static ProportionGuideLibrary _instance;
        #endregion

        #region Properties
        public static ProportionGuideLibrary Library
        {
            get
            {
                // The load runs only while nothing is cached, so later calls return the same
                // instance and any changes made to it.
                if (_instance == null)
                {
                    try
                    {
                        string path = Config.ApplicationSettings.LibDir + @"\smiledesign\ProportionGuideLibrary.xml";
                        XmlSerializer serializer = new XmlSerializer(typeof(ProportionGuideLibrary));
                        using (XmlTextReader reader = new XmlTextReader(path))
                        {
                            // With no resolver, the reader does not fetch external resources the
                            // file refers to, such as a DTD.
                            reader.XmlResolver = null;
                            _instance = serializer.Deserialize(reader) as ProportionGuideLibrary;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure, such as a missing or malformed file, leaves an empty
                        // library cached, and a later Save writes that empty collection over the
                        // file.
                        _instance = new ProportionGuideLibrary();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region Public Methods
        public static void Save()
        {
            string path = Config.ApplicationSettings.LibDir + @"\smiledesign\ProportionGuideLibrary.xml";
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding its
            // default xsi and xsd declarations to the root element.
            namespaces.Add(string.Empty, string.Empty);

            XmlSerializer serializer = new XmlSerializer(typeof(ProportionGuideLibrary));
            // Library first loads the file if nothing has been loaded yet, before the writer opens it.
            ProportionGuideLibrary library = Library;
            using (XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.IndentChar = '\t';
                writer.Indentation = 1;
                serializer.Serialize(writer, library, namespaces);
            }
        }
        #endregion

        #region ProportionGuide
        [Serializable]
        public class ProportionGuide
        {
            #region Constructors
            private ProportionGuide()
            {
                // Starts each guide with an empty line list rather than null.
                Lines = new List<Line>();
            }
            #endregion

            #region Properties
            public List<Line> Lines;

            public string Name
            {
                get
                {
                    // For example, parts "A" and "B" give the translation of "A", then " - B";
                    // with only "B", the result is "B"; with neither, the result is "".
                    if (!string.IsNullOrEmpty(this.TranslatedNamePart) && !string.IsNullOrEmpty(this.UntranslatedNamePart))
                    {
                        return DentalConfig.ConfigBase.Translation[this.TranslatedNamePart] + " - " + this.UntranslatedNamePart;
                    }

                    if (!string.IsNullOrEmpty(this.TranslatedNamePart))
                    {
                        return DentalConfig.ConfigBase.Translation[this.TranslatedNamePart];
                    }

                    if (!string.IsNullOrEmpty(this.UntranslatedNamePart))
                    {
                        return this.UntranslatedNamePart;
                    }

                    return "";
                }
            }

            public string TranslatedNamePart { get; set; }
            public string UntranslatedNamePart { get; set; }
            #endregion

            [Serializable]
            public class Line
            {
                #region Fields
                /// <summary>
                /// Written as an attribute on the line element rather than as a child element.
                /// </summary>
                [XmlAttribute]
                public double Distance;
                #endregion

                #region Constructors
                public Line()
                {
                    Distance = 0.0;
                }

                public Line(double distanceToCenter)
                {
                    Distance = distanceToCenter;
                }
                #endregion
            }
        }
        #endregion
    }
}
