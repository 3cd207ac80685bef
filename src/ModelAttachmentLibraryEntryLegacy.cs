/*
 * Holds one attachment entry of a model library in the shape XmlSerializer reads and writes under
 * the root element ModelAttachmentLibraryEntry, with each public field mapped to an element. The
 * nullable options stay null when their element is absent. Keyword is left out of the XML, so it
 * has to be filled in after loading.
 */
using DentalBaseDotNet;
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace EvreNor {
    [Serializable, XmlRoot("ModelAttachmentLibraryEntry") ]
    public class ModelAttachmentLibraryEntryLegacy : IModelBuilderLibraryEntry{
        public AttachmentType Type = AttachmentType.Mesh;
        public string Attachment;
        public string AttachmentLower;
        public string AttachmentUpper;
        public Boolean FixUpperLower;
        public Boolean GroupAll = false;
        public Nullable<double> MinDistUpperLower;
        public Nullable<double> DistToBottom;
        public Nullable<double> MinDistBottom;
        public Nullable<Boolean> AutoOrientAttachment;
        public Nullable<Boolean> NegativeAttachment;
        public string DisplayInformation;
        public string AttachmentDescription;
        public string Supplier;
        public TransFormationRestrictions TranslationRestriction;
        public TransFormationRestrictions RotationRestriction;
        public Nullable<Boolean> CanOnlyBeAddedOnce;
        public Nullable<Boolean> NoPlacementValidityCheck;
        public Nullable<Boolean> NoCollisionCheckBetweenUpperAndLowerParts;
        
        [XmlElement(ElementName = "Material")]
        public DentalConfig.ColorDefinition Material;
        [XmlElement(ElementName = "RenderEffect")]
        public DentalConfig.RenderEffectSettings.RenderEffectSettings RenderEffect;

        /// <summary>
        /// True only when none of the three mesh references is set; a value in Attachment alone, or
        /// in just the lower or upper part, makes this false.
        /// </summary>
        public bool IsPinAttachment() { 
            return Attachment == null && AttachmentLower == null && AttachmentUpper == null;
        }
        
        public enum AttachmentType {
            Mesh,
            SupportPin
        }

        [Serializable]
        public class TransFormationRestrictions {
            public DirectionTypeEnum DirectionType = DirectionTypeEnum.Ignore;
            public Vec3 Direction;
            /// <summary>
            /// Positive values name a direction and negative ones a plane normal, with 1 and -1
            /// local and 2 and -2 global; None is a second name for Ignore, so both are 0.
            /// </summary>
            public enum DirectionTypeEnum {
                Ignore            =  0,
                LocalDirection    =  1,
                GlobalDirection   =  2,
                LocalPlaneNormal  = -1,
                GlobalPlaneNormal = -2,
                None = Ignore,
            }
        }

        [XmlIgnore]
        public string Keyword {get;set;}
    }
}
