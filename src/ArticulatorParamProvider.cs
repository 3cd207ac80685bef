/*
 * Loads articulator settings from an XML file and keeps the result for getArticulatorSettings.
 * After deserializing, it applies the full denture overrides when the jaw is a full or single-arch
 * denture case. For a single-arch case it then applies the single-arch overrides on top.
 */
using DentalConfig;
using System;
using System.IO;
using System.Xml.Serialization;

namespace EvreNor
{
    [Serializable()]
    public class ArticulatorParamProvider
    {

        public void Load(string xmlFile, Jaw jawForVariableOverride) //Load an xmlfile through an XmlSerializer and safe it to an ArticulatorSettingsobject
        {
            XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof(ArticulatorSettings));
            ArticulatorSettings myPersitentCollection;
            FileStream FILE;
            try
            {
                FILE = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch
            {
                // A file that cannot be opened is not an error: the settings become null and Load
                // returns without throwing.
                m_parameters = null;
                return;
            }
            try
            {
                using (FILE)
                {
                    myPersitentCollection = (ArticulatorSettings)serializer.Deserialize(FILE);
                }
                if (myPersitentCollection != null)  //And set the parameters 4 variable overrides if necessary
                {
                    if (jawForVariableOverride.IsFullDentureOrSingleArchDentureCase)
                    {
                        myPersitentCollection.ApplyOverrideParam(myPersitentCollection.FullDentureParamOverride);
                    }
                    if (jawForVariableOverride.IsSingleArchDentureCase)
                    {
                        myPersitentCollection.ApplyOverrideParam(myPersitentCollection.FullDentureSingleArchParamOverride);
                    }
                }

                m_parameters = myPersitentCollection;
            }

            catch
            {
                // Any exception from deserializing or from applying the overrides lands here,
                // clears the settings and is rethrown as an invalid format message that names the
                // file.
                m_parameters = null;
                throw new Exception("Config file " + xmlFile + " has invalid format.");
            }
        }

        public ArticulatorSettings getArticulatorSettings() { return m_parameters; }

        /// <summary>
        /// Holds default settings until Load runs. After a failed Load, getArticulatorSettings
        /// returns null.
        /// </summary>
        private ArticulatorSettings m_parameters = new ArticulatorSettings();

    }
}
