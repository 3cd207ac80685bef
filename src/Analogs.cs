/*
 * Describes lab analog library entries read from XML. A ModelLabAnalogEntries group holds shared
 * display text, an attachment description, a supplier and a list of ModelLabAnalogEntry items.
 * Each item names its analog file, compatible implants, allowed plates, symmetry, offset method
 * and limits, and an optional retention mesh file. Fields marked XmlIgnore are skipped by XML
 * serialization and are left for loading code to fill in.
 */
using System.Collections.Generic;

namespace EvreNor
{
    [System.Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ModelLabAnalogEntries
    {
        public string DisplayInformation;

        public string AttachmentDescription;

        public string Supplier;

        [System.Xml.Serialization.XmlIgnore]
        public string FullDirectoryName;

        public List<ModelLabAnalogEntry> LabAnalogs;
    }

    [System.Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ModelLabAnalogEntry
    {
        public string SubtypeInfo;
        
        public int RotationalSymmetry;
        
        public List<string> CompatibleImplants;
        
        public List<string> AllowedPlates;
        
        public string ModelLabAnalogFile;
        
        public ModelLabAnalogEntry.RetentionMeshConfig? RetentionMeshType;

        //-- Available configurations
        public enum OffsetMethods
        {
            None,
            RadialScaling,
            RadialOffset,
            HorizontalFaceOffset
        }

        public OffsetMethods OffsetMethod;
        
        public double OffsetMinimum;
        
        public double OffsetMaximum;
        
        public double OffsetProvided;

        [System.Xml.Serialization.XmlIgnore]
        public string LibraryDisplayInformation;

        [System.Xml.Serialization.XmlIgnore]
        public string AttachmentDescription;

        [System.Xml.Serialization.XmlIgnore]
        public string FullDirectoryName;

        [System.Xml.Serialization.XmlIgnore]
        public string Keyword { get; set; }

        [System.Serializable]
        public struct RetentionMeshConfig
        {
            public string ModelLabAnalogRetentionFile;
        }

        public override string ToString()
        {
            // Falls back to SubtypeInfo only when Keyword is null; an empty Keyword is returned as
            // is.
            return Keyword ?? SubtypeInfo;
        }
    }
}
