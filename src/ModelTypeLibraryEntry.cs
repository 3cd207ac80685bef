/*
 * Describes a model-type library entry that XmlSerializer maps to a LibraryEntry element in its
 * own XML namespace. It holds localized display texts, adjustable numeric parameters and the model
 * types offered. The parameterless constructor serves deserialization, while the other one turns a
 * legacy ModelBuilderLibraryEntry into a single model height parameter and a single ModelType. The
 * string properties and Keyword are not serialized, and the text properties look up the default
 * localization of their lists on each read.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using DentalConfig.RenderEffectSettings;
using DentalConfig.SAM;

#endregion


namespace EvreNor {
    [Serializable]
    [XmlRoot(ElementName = "LibraryEntry", Namespace = "http://modellibrary.example/model/type")]
    public class ModelTypeLibraryEntry : IModelBuilderLibraryEntry
        {
            [DefaultValue(null)]
            public String Supplier;

            [XmlElement(ElementName = "DisplayInformation")]
            public ModelLibraryLocalizedString[] DisplayInformationList;

            [XmlElement(ElementName = "AttachmentDescription")]
            public ModelLibraryLocalizedString[] AttachmentDescriptionList;

            [XmlAttribute, DefaultValue(null)]
            public String DefaultModelType;

            [XmlIgnore]
            public String FullDirectoryName;

            [XmlElement(ElementName = "Parameter")]
            public Parameter[] Parameters;

            [XmlElement(ElementName = "ModelType")]
            public ModelType[] ModelTypes;

            [XmlIgnore]
            public String DisplayInformation
            {
                get
                {
                    return DisplayInformationList.GetLocalization("default");
                }
            }

            [XmlIgnore]
            public String AttachmentDescription
            {
                get
                {
                    return AttachmentDescriptionList.GetLocalization("default");
                }
            }

            [XmlIgnore]
            public string Keyword { get; set; }

            public ModelTypeLibraryEntry() {  }

            public ModelTypeLibraryEntry(ModelBuilderLibraryEntry legacy) {
                Supplier = legacy.Supplier;
                DisplayInformationList =
                    ModelLibraryLocalizedString.FromLegacy(legacy.DisplayInformation);
                // Set global parameters
                Parameters = new Parameter[1];
                Parameters[0] = new Parameter();
                Parameters[0].Name = "ModelAlignmentProcessorControl.ModelHeight";
                Parameters[0].Id = "modelheight";
                // When the legacy entry has no bounds, the limits collapse onto the height itself:
                // with ModelHeight 20, no minimum and a maximum of 30, the parameter gets Min 20,
                // Max 30 and Default 20.
                Parameters[0].Min = legacy.ModelHeightMinimum.GetValueOrDefault(legacy.ModelHeight);
                Parameters[0].Max = legacy.ModelHeightMaximum.GetValueOrDefault(legacy.ModelHeight);
                Parameters[0].Default = legacy.ModelHeight;
                
                ModelTypes = new ModelType[1];
                ModelTypes[0] = new ModelType(legacy);
            }

            public override string ToString() {
                // Uses the localized display text whenever that list was loaded, and otherwise
                // falls back to Keyword, which stays null until a caller sets it.
                if (DisplayInformationList != null) {
                    return DisplayInformation;
                }

                return Keyword;
            }

            [Serializable]
            public class Parameter
            {
                [XmlText]
                public String Name;

                [XmlElement(ElementName = "Text")]
                public ModelLibraryLocalizedString[] Names;

                [XmlAttribute]
                public String Id;

                [XmlAttribute]
                public Double Min;

                /// <summary>
                /// These initial values stay in place when the attribute is missing from the XML,
                /// so a parameter without Max reads as 1, and one without Decimals or Unit reads as
                /// 2 and mm.
                /// </summary>
                [XmlAttribute]
                public Double Max = 1;

                [XmlAttribute]
                public Double Default;

                [XmlAttribute]
                public int Decimals = 2;

                [XmlAttribute]
                public String Unit = "mm";

                [XmlIgnore]
                public String TranslatedName
                {
                    get
                    {
                        // Passes the plain Name text to the lookup along with the localized Names
                        // array.
                        return Names.GetLocalization(Name);
                    }
                }
            }
        }

}
