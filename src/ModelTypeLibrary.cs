/*
 * Provides ModelLibrary<T>, a dictionary of XML library entries keyed by Keyword, and
 * ModelTypeLibrary, its lazily created single instance for the plates folder. The library loads
 * itself on construction by reading config.xml from each subfolder of its library folder.
 * Subclasses override LoadConfigFile to accept more than one XML format and PostLoad to fill in
 * values derived from the folder; LoadConfigFile calls PostLoad itself. When a debug setting is
 * on, unknown XML elements are collected through serializer events and are shown and cleared by
 * FlushUnknownElementErrors after loading.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace EvreNor
{
    public class ModelLibrary<T> : System.Collections.Generic.Dictionary<string, T>
        where T : class, IModelBuilderLibraryEntry
    {
        private string _libDir;
        public string Dir
        {
            get
            {
                // Recomputed on each read, so a changed LibDir setting is picked up; the subfolder
                // string begins with a backslash so it joins onto LibDir.
                return Config.ApplicationSettings.LibDir + _libDir;
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// As a static field of a generic class, each constructed ModelLibrary&lt;T&gt; type has
        /// its own list, shared by all instances of that type.
        /// </summary>
        public static List<string> ErrorsDuringDeserialization = new List<string>();

        public virtual void PostLoad(T entry, string configFile)
        {
        }

        protected ModelLibrary(string libDir, string libName)
        {
            _libDir = libDir;
            Name = libName;
            // A duplicate keyword throws and stops the scan, so entries loaded before it stay in
            // the dictionary and later folders are skipped. The catch reports the error instead of
            // letting the constructor fail.
            using (new BenchmarkToken("ModelLibrary Initialization(Name=" + Name + ", LibDir=" + libDir + ")"))
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(Dir);
                    foreach (DirectoryInfo directory in dir.EnumerateDirectories())
                    {
                        T entry = LoadConfigFile(directory.FullName + "\\config.xml");
                        // Folders whose config is missing or fails to load give null and are
                        // skipped.
                        if (entry != default(T))
                        {
                            if (this.ContainsKey(entry.Keyword))
                            {
                                throw new Exception("Multiple library entries with same keyword: " + entry.Keyword);
                            }
                            this[entry.Keyword] = entry;
                        }
                    }

                    // Reached only when the scan finishes without an exception.
                    ModelTypeLibrary.FlushUnknownElementErrors();
                }
                catch (Exception e)
                {
                    if (Config.ApplicationSettings.UnitTestMode)
                    {
                        System.Diagnostics.Trace.WriteLine(DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                    }

                    SolverenMessageBox.Show("Error Initializing " + Name + "!");
                    ErrorReporting.HandleException(e, false);
                }
            }
        }

        public static void SerializerUnknownElement(object sender, XmlElementEventArgs e)
        {
            ErrorsDuringDeserialization.Add("config:\t" + e.Element.Name + " " + e.Element.InnerXml + "\n\t LineNumber: " + e.LineNumber + "\n\t LinePosition: " + e.LinePosition);
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps the handler from being attached twice if the same
        /// serializer object is handed out again; removing a handler that is not attached does
        /// nothing.
        /// </summary>
        protected static XmlSerializer GetXmlSerializer(Type type)
        {
            XmlSerializer s = ConfigBase.GetXmlSerializer(type);
            if (Config.ApplicationSettings.ModelBuilderLibraryDebugUnknownXMLElements)
            {
                s.UnknownElement -= new XmlElementEventHandler(SerializerUnknownElement);
                s.UnknownElement += new XmlElementEventHandler(SerializerUnknownElement);
            }
            return s;
        }

        protected virtual T LoadConfigFile(string configFile)
        {
            if (configFile == null || configFile == "" || !File.Exists(configFile))
            {
                return default(T);
            }
            XmlSerializer serializer = GetXmlSerializer(typeof(T));
            try
            {
                // FileShare.ReadWrite lets the file be read while another process holds it open
                // for writing.
                using (FileStream fs = new FileStream(configFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    T entry = (T)serializer.Deserialize(fs);
                    // Any exception from deserializing or from PostLoad is caught below, shown in
                    // a message box, and turned into null.
                    PostLoad(entry, configFile);
                    return entry;
                }
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(Name + ", LoadConfigFileError" + configFile + ":" + ex);
                return default(T);
            }
        }
    }

    public class ModelTypeLibrary : ModelLibrary<ModelTypeLibraryEntry>
    {
        /// <summary>
        /// Lazy defers the plates folder scan until SingleInstance is first read; the default Lazy
        /// mode creates the instance once, even with concurrent callers.
        /// </summary>
        private static readonly Lazy<ModelTypeLibrary> _modelTypeLibrary = new Lazy<ModelTypeLibrary>(
            () => { return new ModelTypeLibrary(); });

        protected ModelTypeLibrary() : base("\\modelcreator\\plates\\", nameof(ModelTypeLibrary))
        {
        }

        /// <summary>
        /// Tries the ModelTypeLibraryEntry format first, then converts a ModelBuilderLibraryEntry
        /// through the ModelTypeLibraryEntry constructor, optionally writing the converted XML
        /// beside the source. A document that neither accepts returns null without a message.
        /// </summary>
        protected override ModelTypeLibraryEntry LoadConfigFile(string configFile)
        {
            if (configFile == null || configFile == "" || !File.Exists(configFile))
            {
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);
                ModelTypeLibraryEntry entry = null;
                var modelTypeLibraryEntrySerializer = GetXmlSerializer(typeof(ModelTypeLibraryEntry));
                if (modelTypeLibraryEntrySerializer.CanDeserialize(new XmlNodeReader(xmlDoc)))
                {
                    entry = (ModelTypeLibraryEntry)modelTypeLibraryEntrySerializer.Deserialize(new XmlNodeReader(xmlDoc));
                }
                else
                {
                    XmlSerializer modelBuilderLibraryEntrySerializer = GetXmlSerializer(typeof(ModelBuilderLibraryEntry));
                    if (modelBuilderLibraryEntrySerializer.CanDeserialize(new XmlNodeReader(xmlDoc)))
                    {
                        entry = new ModelTypeLibraryEntry((ModelBuilderLibraryEntry)modelBuilderLibraryEntrySerializer.Deserialize(new XmlNodeReader(xmlDoc)));
                        if (Config.ApplicationSettings.ModelCreatorAutoConvertLegacyLibraryOutputName != null)
                        {
                            using (StreamWriter sw = new StreamWriter(Path.GetDirectoryName(configFile) + "\\" + Config.ApplicationSettings.ModelCreatorAutoConvertLegacyLibraryOutputName))
                            {
                                modelTypeLibraryEntrySerializer.Serialize(sw, entry);
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                this.PostLoad(entry, configFile); 

                return entry;
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(this.Name + ", LoadConfigFileError" + configFile + ":" + ex);
                return null;
            }
        }

        /// <summary>
        /// Gives each model type its entry's supplier and folder and a keyword of the form entry
        /// keyword/Id. For a folder named Standard with no keyword in the XML, a type with Id A
        /// gets Standard/A and a type with no Id gets Standard. A null ModelTypes makes the loop
        /// throw, which LoadConfigFile catches and reports.
        /// </summary>
        public override void PostLoad(ModelTypeLibraryEntry entry, string configFile)
        {
            entry.FullDirectoryName = Path.GetDirectoryName(configFile);
            var dirInfo = new DirectoryInfo(entry.FullDirectoryName);
            if (entry.DisplayInformationList == null)
            {
                entry.DisplayInformationList = ModelLibraryLocalizedString.FromLegacy(dirInfo.Name);
            }

            if (string.IsNullOrEmpty(entry.Keyword))
            {
                entry.Keyword = dirInfo.Name;
            }

            foreach (ModelType type in entry.ModelTypes)
            {
                type.Supplier = entry.Supplier;
                type.Keyword = type.Id != null ? entry.Keyword + "/" + type.Id : entry.Keyword;
                type.FullDirectoryName = entry.FullDirectoryName;
            }
        }

        public static ModelTypeLibrary SingleInstance
        {
            get
            {
                return _modelTypeLibrary != null ? _modelTypeLibrary.Value : null;
            }
        }

        public static void FlushUnknownElementErrors()
        {
            if (Config.ApplicationSettings.ModelBuilderLibraryDebugUnknownXMLElements && ErrorsDuringDeserialization != null && ErrorsDuringDeserialization.Count > 0)
            {
                // The text is built before the list is cleared, so the queued UI callback still
                // has it. BeginInvoke returns at once, and the notification appears later on the
                // dispatcher thread.
                string errorstring = ErrorsDuringDeserialization.Aggregate((a, b) => a + "\n" + b);
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    DentalGUIHelper.SolverenNotification.Show(errorstring, "Unknown XML Elements found. See console for full list.", true);
                    System.Diagnostics.Trace.WriteLine("Unknown XML Elements found:");
                    System.Diagnostics.Trace.WriteLine(errorstring);
                }));
            }
            // Cleared even when the debug setting is off, so each call leaves an empty list for
            // the next load.
            if (ErrorsDuringDeserialization != null)
            {
                ErrorsDuringDeserialization.Clear();
            }
        }
    }
}
