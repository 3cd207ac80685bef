/*
 * Loads dental model attachment entries, one per subfolder of the attachments library folder, into
 * a keyword-keyed ModelLibrary. Each config.xml is first read as a ModelAttachmentLibraryEntry. If
 * that serializer cannot read it, it is read as ModelAttachmentLibraryEntryLegacy, checked, and
 * converted into placement transforms, mesh components and movement limits, optionally writing the
 * converted XML beside the source. PostLoad then fills in the directory, display text and keyword
 * from the folder name and derives placement constraints from the allowed move and rotate axes. A
 * failure while loading one file shows a message and yields null, so that folder is left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;

namespace EvreNor
{
    public class ModelAttachmentLibrary : ModelLibrary<ModelAttachmentLibraryEntry>
    {
        [NonSerialized]
        public static FindUnlockCertificateFileNameDelegate certDel = null;

        /// <summary>
        /// The base constructor scans the library folder and calls the LoadConfigFile override
        /// below for each subfolder, so all entries are loaded by the time this constructor's empty
        /// body runs.
        /// </summary>
        public ModelAttachmentLibrary() :
            base("\\modelcreator\\attachments\\", nameof(ModelAttachmentLibrary))
        {
        }

        /// <summary>
        /// Builds the mesh provider for one legacy mesh file: an Alignment for the given jaw, an
        /// optional Z translation by DistToBottom, and a second Alignment. For example, with
        /// DistToBottom 2.5 and AutoOrientAttachment unset, the transforms are Alignment with
        /// AutoFlip true, then a Z Translation by the constant 2.5 with both Z origins at Bottom,
        /// then Alignment with RelativeToBottom true. With DistToBottom null, only the two
        /// alignments remain and the Z origins are not set.
        /// </summary>
        private static ModelAttachmentLibraryEntry.MeshFile GetLegacyMeshFileProvider(string filename, ModelAttachmentLibraryEntry.JawType jaw, ModelAttachmentLibraryEntryLegacy legacy)
        {
            ModelAttachmentLibraryEntry.MeshFile provider = new ModelAttachmentLibraryEntry.MeshFile(filename);
            List<ModelAttachmentLibraryEntry.AffineTransform> transforms = new List<ModelAttachmentLibraryEntry.AffineTransform>();
            // A missing AutoOrientAttachment counts as false, which turns AutoFlip on in the first
            // alignment.
            bool autoOrient = legacy.AutoOrientAttachment.GetValueOrDefault(false);
            transforms.Add(new ModelAttachmentLibraryEntry.Alignment
            {
                Jaw = jaw,
                AutoFlip = !autoOrient
            });
            if (legacy.DistToBottom != null)
            {
                transforms.Add(new ModelAttachmentLibraryEntry.Translation
                {
                    Axis = ModelAttachmentLibraryEntry.AxisType.Z,
                    terms = new ModelAttachmentLibraryEntry.AffineTransform.Term[] {
                        new ModelAttachmentLibraryEntry.AffineTransform.Constant(legacy.DistToBottom.Value)
                    },
                });
                // The upper jaw measures from the top only when auto orientation is on; the lower
                // jaw measures from the bottom in both cases.
                provider.ZOriginUpper = autoOrient ? ModelAttachmentLibraryEntry.MeshFile.ZOriginType.Top : ModelAttachmentLibraryEntry.MeshFile.ZOriginType.Bottom;
                provider.ZOriginLower = ModelAttachmentLibraryEntry.MeshFile.ZOriginType.Bottom;
            }
            transforms.Add(new ModelAttachmentLibraryEntry.Alignment
            {
                Jaw = jaw,
                RelativeToBottom = legacy.DistToBottom != null
            });
            provider.Transforms = transforms.ToArray();
            return provider;
        }

        protected override ModelAttachmentLibraryEntry LoadConfigFile(string configFile)
        {
            // A missing or empty path yields null, which the base constructor treats as no entry
            // for that folder.
            if (configFile == null || configFile == "" || !File.Exists(configFile))
            {
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);

                ModelAttachmentLibraryEntry entry = null;
                // CanDeserialize tests whether the document's root element matches the
                // serializer's type, so the new format is tried first and the legacy type second.
                // Each check and each read uses its own XmlNodeReader over the loaded document.
                var modelAttachmentLibraryEntrySerializer = GetXmlSerializer(typeof(ModelAttachmentLibraryEntry));

                if (modelAttachmentLibraryEntrySerializer.CanDeserialize(new XmlNodeReader(xmlDoc)))
                {
                    entry = (ModelAttachmentLibraryEntry)modelAttachmentLibraryEntrySerializer.Deserialize(new XmlNodeReader(xmlDoc));
                }
                else
                {
                    var modelAttachmentLibraryEntryLegacySerializer = GetXmlSerializer(typeof(ModelAttachmentLibraryEntryLegacy));
                    
                    if (modelAttachmentLibraryEntryLegacySerializer.CanDeserialize(new XmlNodeReader(xmlDoc)))
                    {
                        var legacy = (ModelAttachmentLibraryEntryLegacy)modelAttachmentLibraryEntryLegacySerializer.Deserialize(new XmlNodeReader(xmlDoc));

                        // A legacy entry must name either a single Attachment or the Upper/Lower
                        // pair, never both. The next check rejects a pair with only one side set.
                        // These exceptions are caught below, so an invalid entry is reported and
                        // skipped.
                        if ((legacy.Attachment != null) && ((legacy.AttachmentUpper != null) || (legacy.AttachmentLower != null)))
                        {
                            throw new Exception("Invalid attachment entry: " + legacy.DisplayInformation);
                        }
                        if ((legacy.AttachmentUpper != null) ^ (legacy.AttachmentLower != null))
                        {
                            throw new Exception("Invalid attachment entry: " + legacy.DisplayInformation);
                        }
                        // FixUpperLower and DistToBottom exclude each other. All three checks run
                        // before support pins are dropped, so a support pin with a bad combination
                        // is still reported.
                        if (legacy.FixUpperLower && legacy.DistToBottom != null)
                        {
                            throw new Exception("Invalid attachment entry, using FixUpperLower and DistToBottom for the same attachment is not permitted: " + legacy.DisplayInformation);
                        }

                        // Support pin entries are not converted; returning null leaves them out of
                        // the library.
                        if (legacy.Type == ModelAttachmentLibraryEntryLegacy.AttachmentType.SupportPin)
                        {
                            return null;
                        }

                        entry = new ModelAttachmentLibraryEntry();
                        entry.Supplier = legacy.Supplier;
                        entry.DisplayInformationList = ModelLibraryLocalizedString.FromLegacy(legacy.DisplayInformation);

                        var transforms = new List<ModelAttachmentLibraryEntry.AffineTransform>();
                        // Orientation and translation both refer to the _clickpoint reference.
                        // With DistToBottom set, the translation follows the click point only in
                        // XY and leaves Z to the DistToBottom translation in each mesh provider.
                        var orientation = new ModelAttachmentLibraryEntry.Orientation
                        {
                            Axis = ModelAttachmentLibraryEntry.AxisType.Y,
                            Ref = "_clickpoint"
                        };
                        transforms.Add(orientation);
                        transforms.Add(new ModelAttachmentLibraryEntry.Translation
                        {
                            Ref = "_clickpoint",
                            Axis = legacy.DistToBottom != null ? ModelAttachmentLibraryEntry.AxisType.XY : ModelAttachmentLibraryEntry.AxisType.XYZ
                        });

                        entry.Placement = new ModelAttachmentLibraryEntry.PlacementType();
                        entry.Placement.Transforms = transforms.ToArray();

                        // One Attachment gives one component usable on any jaw; an Upper/Lower
                        // pair gives two components forced to their jaws.
                        if (legacy.Attachment != null)
                        {
                            entry.Components = new ModelAttachmentLibraryEntry.Component[1];
                            entry.Components[0] = new ModelAttachmentLibraryEntry.Component();
                            entry.Components[0].Mesh = GetLegacyMeshFileProvider(legacy.Attachment, ModelAttachmentLibraryEntry.JawType.Any, legacy);
                        }
                        else if ((legacy.AttachmentUpper != null) && (legacy.AttachmentLower != null))
                        {
                            entry.Components = new ModelAttachmentLibraryEntry.Component[2];
                            entry.Components[0] = new ModelAttachmentLibraryEntry.Component();
                            entry.Components[1] = new ModelAttachmentLibraryEntry.Component();
                            entry.Components[0].Mesh = GetLegacyMeshFileProvider(legacy.AttachmentUpper, ModelAttachmentLibraryEntry.JawType.Upper, legacy);
                            entry.Components[1].Mesh = GetLegacyMeshFileProvider(legacy.AttachmentLower, ModelAttachmentLibraryEntry.JawType.Lower, legacy);
                            entry.Components[0].ForceJaw = ModelAttachmentLibraryEntry.JawType.Upper;
                            entry.Components[1].ForceJaw = ModelAttachmentLibraryEntry.JawType.Lower;
                            // Unless FixUpperLower is set, each component is also limited by
                            // IfJaw, and a Peer placement with the same click point orientation
                            // and translation is added.
                            if (!legacy.FixUpperLower)
                            {
                                entry.Components[0].IfJaw = ModelAttachmentLibraryEntry.JawType.Upper;
                                entry.Components[1].IfJaw = ModelAttachmentLibraryEntry.JawType.Lower;
                                var transforms2 = new List<ModelAttachmentLibraryEntry.AffineTransform>();
                                transforms2.Add(new ModelAttachmentLibraryEntry.Orientation
                                {
                                    Axis = ModelAttachmentLibraryEntry.AxisType.Y,
                                    Ref = "_clickpoint"
                                });
                                transforms2.Add(new ModelAttachmentLibraryEntry.Translation
                                {
                                    Axis = legacy.DistToBottom != null ? ModelAttachmentLibraryEntry.AxisType.XY : ModelAttachmentLibraryEntry.AxisType.XYZ,
                                    Ref = "_clickpoint"
                                });
                                entry.Peer = new ModelAttachmentLibraryEntry.PlacementType();
                                entry.Peer.Transforms = transforms2.ToArray();
                            }
                        }
                        else
                        {
                            // After the checks above, this branch means the legacy entry names no
                            // attachment mesh at all.
                            return null; // neither upper and lower attachment
                        }

                        foreach (var comp in entry.Components)
                        {
                            // Every component of the entry gets the same embed method; a missing
                            // NegativeAttachment means a plain Embed.
                            comp.Method = legacy.NegativeAttachment.GetValueOrDefault(false) ? ModelAttachmentLibraryEntry.Component.MethodType.EmbedNegative : ModelAttachmentLibraryEntry.Component.MethodType.Embed;
                        }

                        entry.Placement.GroupAll = legacy.GroupAll;

                        // The switches map Abs.MaxCoord 0, 1 and 2 to the X, Y and Z axes. For
                        // example, MaxCoord 1 gives Move Y for GlobalDirection, and XZ, the plane
                        // normal to Y, for GlobalPlaneNormal. Any other direction type sets Move
                        // to None. A value outside 0 to 2, or a null TranslationRestriction,
                        // leaves Move as it was.
                        if (legacy.TranslationRestriction != null)
                        {
                            if (legacy.TranslationRestriction.DirectionType == ModelAttachmentLibraryEntryLegacy.TransFormationRestrictions.DirectionTypeEnum.GlobalDirection)
                            {
                                switch (legacy.TranslationRestriction.Direction.Abs.MaxCoord)
                                {
                                    case 0:
                                        entry.Placement.Move = ModelAttachmentLibraryEntry.AxisType.X;
                                        break;
                                    case 1:
                                        entry.Placement.Move = ModelAttachmentLibraryEntry.AxisType.Y;
                                        break;
                                    case 2:
                                        entry.Placement.Move = ModelAttachmentLibraryEntry.AxisType.Z;
                                        break;
                                }
                            }
                            else if (legacy.TranslationRestriction.DirectionType == ModelAttachmentLibraryEntryLegacy.TransFormationRestrictions.DirectionTypeEnum.GlobalPlaneNormal)
                            {
                                switch (legacy.TranslationRestriction.Direction.Abs.MaxCoord)
                                {
                                    case 0:
                                        entry.Placement.Move = ModelAttachmentLibraryEntry.AxisType.YZ;
                                        break;
                                    case 1:
                                        entry.Placement.Move = ModelAttachmentLibraryEntry.AxisType.XZ;
                                        break;
                                    case 2:
                                        entry.Placement.Move = ModelAttachmentLibraryEntry.AxisType.XY;
                                        break;
                                }
                            }
                            else
                            {
                                entry.Placement.Move = ModelAttachmentLibraryEntry.AxisType.None;
                            }
                        }
                        // Without a rotation restriction the entry rotates around Z, while a
                        // restriction of type None leaves Rotate and the orientation axis unset.
                        // The orientation object is already held in Placement.Transforms, so
                        // assigning AroundAxis also changes the stored transform.
                        if (legacy.RotationRestriction == null)
                        {
                            entry.Placement.Rotate = orientation.AroundAxis = ModelAttachmentLibraryEntry.AxisType.Z;
                        }
                        else if (legacy.RotationRestriction.DirectionType != ModelAttachmentLibraryEntryLegacy.TransFormationRestrictions.DirectionTypeEnum.None)
                        {
                            switch (legacy.RotationRestriction.Direction.Abs.MaxCoord)
                            {
                                case 0:
                                    entry.Placement.Rotate = orientation.AroundAxis = ModelAttachmentLibraryEntry.AxisType.X;
                                    break;
                                case 1:
                                    entry.Placement.Rotate = orientation.AroundAxis = ModelAttachmentLibraryEntry.AxisType.Y;
                                    break;
                                case 2:
                                    entry.Placement.Rotate = orientation.AroundAxis = ModelAttachmentLibraryEntry.AxisType.Z;
                                    break;
                            }
                        }
                        foreach (var comp in entry.Components)
                        {
                            if (legacy.Material != null)
                            {
                                comp.Material = legacy.Material;
                            }
                            if (legacy.RenderEffect != null)
                            {
                                comp.RenderEffect = legacy.RenderEffect;
                            }
                            // Every component of the entry gets the same UniqueId, built from the
                            // config folder name; for example, a folder named Ball yields
                            // uid:Ball.
                            if (legacy.CanOnlyBeAddedOnce.GetValueOrDefault(false))
                            {
                                DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(configFile));
                                comp.UniqueId = "uid:" + dir.Name;
                            }
                        }

                        // When the auto-convert setting names a file, the converted entry is
                        // written as new-format XML beside the source config. This happens before
                        // PostLoad, so the keyword and constraints that PostLoad adds are not yet
                        // on the entry when it is written.
                        if (Config.ApplicationSettings.ModelCreatorAutoConvertLegacyLibraryOutputName != null)
                        {
                            using (StreamWriter sw = new StreamWriter(Path.GetDirectoryName(configFile) + "\\" + Config.ApplicationSettings.ModelCreatorAutoConvertLegacyLibraryOutputName))
                            {
                                modelAttachmentLibraryEntrySerializer.Serialize(sw, entry);
                            }
                        }
                    }
                    else
                    {
                        // Neither serializer accepts the root element; the catch below reports
                        // this like any other load error and returns null.
                        throw new Exception("Invalid XML");
                    }
                }

                // Runs for both formats, after any conversion.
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
        /// Fills in values not read from XML: the folder holding the config, display text and
        /// keyword from the folder name when they are empty, and placement constraints when the XML
        /// gave none. Move is tested as bit flags: each of X, Y and Z whose bit is missing from
        /// Move adds a NoTranslation constraint, so a Move carrying only the X and Y bits adds
        /// NoTranslationZ alone.
        /// </summary>
        public override void PostLoad(ModelAttachmentLibraryEntry entry, string configFile)
        {
            entry.FullDirectoryName = Path.GetDirectoryName(configFile);
            var dirInfo = new DirectoryInfo(entry.FullDirectoryName);
            if (entry.DisplayInformation == null || entry.DisplayInformation == "")
            {
                // The fallback replaces the whole localized list with a single value built from
                // the folder name.
                entry.DisplayInformationList = ModelLibraryLocalizedString.FromLegacy(dirInfo.Name);
            }
            if (entry.Keyword == null || entry.Keyword == "")
            {
                entry.Keyword = dirInfo.Name;
            }
            if (entry.Placement != null && entry.Placement.Constraints == null)
            {
                List<ModelAttachmentLibraryEntry.PlacementType.Constraint> constraints = new List<ModelAttachmentLibraryEntry.PlacementType.Constraint>();
                if ((entry.Placement.Move & ModelAttachmentLibraryEntry.AxisType.X) == 0)
                {
                    constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                        ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.NoTranslationX));
                }
                if ((entry.Placement.Move & ModelAttachmentLibraryEntry.AxisType.Y) == 0)
                {
                    constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                        ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.NoTranslationY));
                }
                if ((entry.Placement.Move & ModelAttachmentLibraryEntry.AxisType.Z) == 0)
                {
                    constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                        ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.NoTranslationZ));
                }
                // Rotate maps to one constraint: None gives OrthogonalInteger, and a single axis
                // or the plane normal to it gives that axis's FlipRotation (X with YZ, Y with XZ,
                // Z with XY). XYZ gives SpecialOrthogonal, and any other value adds nothing.
                switch (entry.Placement.Rotate)
                {
                    case ModelAttachmentLibraryEntry.AxisType.None:
                        constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                            ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.OrthogonalInteger));
                        break;
                    case ModelAttachmentLibraryEntry.AxisType.X:
                    case ModelAttachmentLibraryEntry.AxisType.YZ:
                        constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                            ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.FlipRotationX));
                        break;
                    case ModelAttachmentLibraryEntry.AxisType.Y:
                    case ModelAttachmentLibraryEntry.AxisType.XZ:
                        constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                            ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.FlipRotationY));
                        break;
                    case ModelAttachmentLibraryEntry.AxisType.XY:
                    case ModelAttachmentLibraryEntry.AxisType.Z:
                        constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                            ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.FlipRotationZ));
                        break;
                    case ModelAttachmentLibraryEntry.AxisType.XYZ:
                        constraints.Add(new ModelAttachmentLibraryEntry.PlacementType.Constraint(
                            ModelAttachmentLibraryEntry.PlacementType.Constraint.ConstraintType.SpecialOrthogonal));
                        break;
                }
                entry.Placement.Constraints = constraints.ToArray();
            }
        }
    }
}
