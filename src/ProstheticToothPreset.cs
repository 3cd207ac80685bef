/*
 * Holds a saved denture tooth arrangement, called a preset, that can be recreated from a scene,
 * stored as XML and applied again to scene parts. GeneratePresetBasedOnDentureInScene reads the
 * prosthetic tooth parts of a jaw. It records a world matrix and checksum per tooth, up to four
 * tooth set references, and reference planes and distal points derived through
 * ProstheticModelAnalysisData. It also records an optional production blank alignment per jaw.
 * Loaded presets live in a static cache guarded by a lock on _AllPresets and keyed by
 * UniqueIdentifier. RestorePresetPosition moves scene parts into preset position and writes mesh
 * metadata, from which RestorePresetObjectFromToothPartMetaData can rebuild the preset without the
 * library.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.MathUtils;
using DentalConfig.Utils;

namespace EvreNor
{
  [Serializable]
  [welnodor.GenerateXmlSerializerIncludeAttribute]
  public class ProstheticToothPreset
    {
        #region Constants


        /// <summary>
        /// Mesh metadata keys written by StoreToMetaData onto each part placed from a preset. The
        /// unique identifier, file name and base64 file content together let
        /// RestorePresetObjectFromToothPartMetaData rebuild the preset from the part alone.
        /// IsPresetUsedForToothPart only tests for the identifier key.
        /// </summary>
        public const string MetaDataNameForUniqueIdentifier = "ProstheticToothPresetUniqueIdentifier";
        public const string MetaDataNameForLibraryFileInfoFilename = "ProstheticToothPresetFileName";
        public const string MetaDataNameForLibraryFileInfoHash = "ProstheticToothPresetChecksum";
        public const string MetaDataNameForLibraryFileInfoContent = "ProstheticToothPresetContent";
        /// <summary>
        /// Under this key StoreToMetaData records the part's MatrixFromWorld at the moment the
        /// preset is applied. Multiplying the stored value by the part's current MatrixToWorld
        /// later yields the movement since then, which
        /// PlacePresetProductionBlankAlignmentPartsAccordingToAlignmentObject compares between an
        /// alignment object and its children.
        /// </summary>
        public const string MetaDataNameForMatrixSinceLoadFromPreset = "ProstheticToothPresetMatrixSinceLoadFromPreset";
        public const string MetaDataNameForMatrixSinceModelAnalysisPlacement = "ProstheticToothPresetMatrixSinceModelAnalysisPlacement";

        /// <summary>
        /// Each setting exists once for the upper and once for the lower jaw.
        /// ProductionBlankAlignment.StoreToMetaData and RestoreFromMetaData pick the key by the
        /// part's IsUpper flag, so any key added here must be handled in both methods.
        /// </summary>
        public const string MetaDataNameForProductionBlankAlignmentUpperMatrix = "ProstheticToothPresetProductionBlankAlignmentUpperMatrix";
        public const string MetaDataNameForProductionBlankAlignmentLowerMatrix = "ProstheticToothPresetProductionBlankAlignmentLowerMatrix";
        public const string MetaDataNameForProductionBlankAlignmentUpperName = "ProstheticToothPresetProductionBlankAlignmentUpperName";
        public const string MetaDataNameForProductionBlankAlignmentLowerName = "ProstheticToothPresetProductionBlankAlignmentLowerName";
        public const string MetaDataNameForProductionBlankAlignmentUpperFilename = "ProstheticToothPresetProductionBlankAlignmentUpperFilename";
        public const string MetaDataNameForProductionBlankAlignmentLowerFilename = "ProstheticToothPresetProductionBlankAlignmentLowerFilename";
        public const string MetaDataNameForProductionBlankAlignmentUpperVisualizationFilename = "ProstheticToothPresetProductionBlankAlignmentUpperVisualizationFilename";
        public const string MetaDataNameForProductionBlankAlignmentLowerVisualizationFilename = "ProstheticToothPresetProductionBlankAlignmentLowerVisualizationFilename";
        public const string MetaDataNameForProductionBlankAlignmentUpperTransitionAndLimitFilename = "ProstheticToothPresetProductionBlankAlignmentUpperTransitionAndLimitFilename";
        public const string MetaDataNameForProductionBlankAlignmentLowerTransitionAndLimitFilename = "ProstheticToothPresetProductionBlankAlignmentLowerTransitionAndLimitFilename";
        public const string MetaDataNameForProductionBlankAlignmentUpperDentureCAMDescriptor = "ProstheticToothPresetProductionBlankAlignmentUpperDentureCAMDescriptor";
        public const string MetaDataNameForProductionBlankAlignmentLowerDentureCAMDescriptor = "ProstheticToothPresetProductionBlankAlignmentLowerDentureCAMDescriptor";
        public const string MetaDataNameForProductionBlankAlignmentUpperAxisOcclusal = "ProstheticToothPresetProductionBlankAlignmentUpperAxisOcclusal";
        public const string MetaDataNameForProductionBlankAlignmentLowerAxisOcclusal = "ProstheticToothPresetProductionBlankAlignmentLowerAxisOcclusal";


        #endregion Constants

        #region Statics

        /// <summary>
        /// _AllPresets receives every loaded preset, including ones whose identifier repeats, and
        /// also serves as the lock object for all static cache state. _AvailablePresets keeps only
        /// the first preset found per UniqueIdentifier and is what GetAvailablePresets returns
        /// from.
        /// </summary>
        private static List<ProstheticToothPreset> _AllPresets = new List<ProstheticToothPreset>();
        private static Dictionary<string, ProstheticToothPreset> _AvailablePresets = new Dictionary<string, ProstheticToothPreset>();
        /// <summary>
        /// Directory path and last write time (UTC) of each library folder as of its last complete
        /// load. UpdateLibraryCache compares them with the current folder to decide whether to
        /// reload. A null path means the folder is not cached, and the next update reloads it if it
        /// exists.
        /// </summary>
        private static string _CachedLibaryDir = null;
        private static DateTime _CachedLibaryDirTimeStamp = DateTime.MinValue;
        private static string _CachedLibaryUserDir = null;
        private static DateTime _CachedLibaryUserDirTimeStamp = DateTime.MinValue;

        public static readonly bool AllowPresetUsageWithoutProductionBlankDefault = true;
        
        #endregion

        #region ProstheticToothSetReference

        /// <summary>
        /// Serializable snapshot of one tooth set's identity: identifier, version, checksum and
        /// scaling mode, captured when the preset is generated. GetToothSetIfAvailable turns it
        /// back into an installed set. Each XxxSpecified property follows the XmlSerializer
        /// convention, so an element is written only when its property returns true.
        /// </summary>
        [Serializable]
        public class ProstheticToothSetReference
        {
            /// <summary>
            /// Parameterless constructor required by XmlSerializer, which then fills the properties
            /// present in the XML.
            /// </summary>
            public ProstheticToothSetReference() { }

            public ProstheticToothSetReference(ProstheticToothSet toothSet)
            {
                UniqueIdentifier = toothSet.UniqueIdentifier;
                Version = toothSet.Version;
                // The argument true must match the one used in GetToothSetIfAvailable and
                // Validate, because all three compare this stored string with a freshly computed
                // checksum.
                Checksum = toothSet.Checksum(true);
                ScalingModeCached = toothSet.ScalingMode;
            }

            public string UniqueIdentifier
            {
                get;
                set;
            }
            public bool UniqueIdentifierSpecified => !string.IsNullOrEmpty(UniqueIdentifier);

            public string Version
            {
                get;
                set;
            }
            public bool VersionSpecified => !string.IsNullOrEmpty(Version);

            public string Checksum
            {
                get;
                set;
            }
            public bool ChecksumSpecified => !string.IsNullOrEmpty(Checksum);

            /// <summary>
            /// enum type: EvreNor.ProstheticToothScalingMode
            /// </summary>
            public int? ScalingModeCached
            {
                get;
                set;
            }
            public bool ScalingModeCachedSpecified => ScalingModeCached.HasValue;
            public ProstheticToothScalingMode ScalingModeCachedForBindings
            {
                get
                {
                    // Without a cached value the default scaling mode from the settings is
                    // returned. A cached value is cast without checking that it is defined in the
                    // enum.
                    if (ScalingModeCached.HasValue)
                    {
                        return (ProstheticToothScalingMode) ScalingModeCached.Value;
                    }

                    return ProstheticToothSet.GetDefaultScalingModeForProstheticToothFromSettings();
                }
            }

            /// <summary>
            /// Looks the set up by identifier, using overwriteLibraryDir when given. Unless
            /// disabled, it then rejects a set whose installed version is incompatible with
            /// Version. Only when checkChecksum is requested and a checksum was stored does it also
            /// compare checksums. Every failed step returns null, so a caller cannot tell which
            /// check failed; Validate repeats the checks to report the reason.
            /// </summary>
            public ProstheticToothSet GetToothSetIfAvailable(bool checkVersion = true, bool checkChecksum = false, string overwriteLibraryDir = null)
            {
                var toothSet = ProstheticToothSet.GetToothSetByIdentifier(UniqueIdentifier, overwriteLibraryDir);
                if (toothSet == null)
                {
                    return null;
                }

                if (checkVersion && !toothSet.IsVersionCompatible(Version))
                {
                    return null;
                }

                if (checkChecksum && ChecksumSpecified && Checksum != toothSet.Checksum(true))
                {
                    return null;
                }

                return toothSet;
            }

            /// <summary>
            /// Binding shortcut using the defaults: the version is checked, the checksum is not.
            /// </summary>
            public ProstheticToothSet ToothSetIfAvailable => GetToothSetIfAvailable();
        }

        #endregion

        #region Tooth

        /// <summary>
        /// One tooth entry of a preset. It holds the two-digit tooth number (tens digit quadrant 1
        /// to 4, units digit position, as FindMostDistalToothPart builds them), the tooth's world
        /// matrix at generation, and the checksum of the tooth file that was loaded.
        /// </summary>
        [Serializable]
        [XmlType("ProstheticToothPreset.Tooth")]
        public class Tooth : IEquatable<Tooth>, IComparable<Tooth>
        {
            public int Number
            {
                get;
                set;
            }
            /// <summary>
            /// A number rejected by ValidToothNumber is not written to XML, and Validate reports it
            /// as not specified.
            /// </summary>
            public bool NumberSpecified => EvreNor.Tooth.ValidToothNumber(Number);

            // teeth coordinates are encoded as matrix to support tooth rotation in addition to translation
            public Matrix4? TransformationMatrix
            {
                get;
                set;
            }
            /// <summary>
            /// The matrix is written only when present, non-zero and finite. The same test makes
            /// Validate report it as missing and makes RestorePresetPosition and
            /// GetToothPositionUsingToothSet skip the tooth.
            /// </summary>
            public bool TransformationMatrixSpecified => 
                TransformationMatrix.HasValue
                    && !TransformationMatrix.Value.isZero
                    && !TransformationMatrix.Value.isNaN_Or_Infinity;

            // The checksum allows to detect which STL file was used when the preset was generated.
            // It is very helpful for backwards and forwards compatibility and sanity checks when comparing saved presets with some other tooth.
            // Otherwise you could simply assume that the file name and position suffices to identify the identity of the tooth, but that might cause unnoticed bugs.
            // Thus, when saving a preset, the checksum identifying the content of the original tooth must be saved too, in order to allow proper validity checks when loading a preset.
            public string Checksum
            {
                get;
                set;
            }
            public bool ChecksumSpecified => !string.IsNullOrEmpty(Checksum);
            

            public Tooth()
            {
            }

            public Tooth(int number, Matrix4? transformationMatrix = null, string checksum = null)
            {
                Number = number;
                TransformationMatrix = transformationMatrix;
                Checksum = checksum;
            }

            /// <summary>
            /// Equality by tooth number alone, so IEquatable-based list operations treat two
            /// entries with the same number as equal even if matrices or checksums differ.
            /// EqualsByValue compares all fields.
            /// </summary>
            public bool Equals(Tooth other)
            {
                return Number == other.Number;
            }
            
            /// <summary>
            /// Numbers must match first. Matrices are compared only if at least one side has one:
            /// both absent passes, one absent fails, and both present must be almost equal.
            /// Checksums are then compared as plain strings, so two null checksums match.
            /// </summary>
            public bool EqualsByValue(Tooth other)
            {
                if (other == null)
                {
                    return false;
                }

                if (Number.Equals(other.Number))
                {
                    if (TransformationMatrix != null || other.TransformationMatrix != null)
                    {
                        // The HasValue comparison short-circuits, so .Value is read only when both
                        // sides hold a matrix.
                        if (TransformationMatrix.HasValue != other.TransformationMatrix.HasValue || !TransformationMatrix.Value.isAlmostEqual(other.TransformationMatrix.Value))
                        {
                            return false;
                        }
                    }

                    if (Checksum != other.Checksum)
                    {
                        return false;
                    }
                    return true;
                } 

                return false;
            }

            /// <summary>
            /// Orders by ToothSorter's along-the-jaw order rather than numerically. Teeth.Sort() in
            /// GeneratePresetBasedOnDentureInScene relies on this, so saved presets list teeth in
            /// jaw order.
            /// </summary>
            public int CompareTo(Tooth other)
            {
                return ToothSorter.SortTeethAlongJawCompare(Number, other.Number);
            }
        }
        
        #endregion

        #region ProductionBlankAlignment

        /// <summary>
        /// Per-jaw description of a production blank: display name, geometry, visualization and
        /// transition files, placement matrix, CAM descriptor and occlusal axis. It is serialized
        /// inside the preset and mirrored into mesh metadata of scene parts through StoreToMetaData
        /// and RestoreFromMetaData.
        /// </summary>
        [Serializable]
        public class ProductionBlankAlignment
        {
            #region Statics
            
            /// <summary>
            /// The default occlusal axis points along negative Z. The AxisOcclusal getter maps
            /// near-equal or degenerate values back to this exact instance, so
            /// AxisOcclusalSpecified becomes true only for a real deviation.
            /// </summary>
            public static readonly Vec3 AxisOcclusalDefault = -Vec3.AxisZ;

            public static bool? IsProductionBlankAlignmentAllowedByLicense(bool showUserNotificationMessage)
            {
                // When customer id and build day are both zero and DebugFeatureCheck is off, the
                // answer is true without any license lookup.
                if (Viewer.CustomerID == 0 && BuildInfo.BuildNumberDay == 0 && 
                    !Config.ApplicationSettings.DebugFeatureCheck)
                {
                    return true;
                }

                // license check
                if (Config.FeatureEnabledCheckDelegate == null)
                {
                    throw new InvalidProgramException("FeatureEnabledCheckDelegate==null");
                }

                // The add-on counts as missing when the feature is disabled or its expiry lies in
                // the past. A feature with no expiry date counts as unlimited. In the missing case
                // a session event is logged and, if requested, a translated warning is shown
                // before returning false. No path returns null despite the nullable return type.
                if (!Config.IsFeatureEnabled("FullDentureInCADProductionBlankAddOn", out var featureActiveUntil) ||
                    (featureActiveUntil.HasValue && featureActiveUntil.Value < DateTime.UtcNow))
                {
                    ErrorReporting.AddSessionEvent("Warning.FullDentureInCADProductionBlankAddOn.RequestedButNotActivated");
                    if (showUserNotificationMessage)
                    {
                        DentalGUIHelper.SolverenNotification.Show(Config.Translation.StringFormat("FullDentureInCADProductionBlankAddOn.RequestedButNotActivatedDueToMissingLicense.Text", Config.Translation.StringFormat("ModuleNotActivatedCheckForUpdateHint", Config.Translation["FullDentureInCADProductionBlankAddOnModule"])), Config.Translation["FullDentureInCADProductionBlankAddOn.RequestedButNotActivated.Title"], System.Windows.MessageBoxImage.Warning, false);
                    }

                    return false;
                }

                return true;
            }

            /// <summary>
            /// The same license check without a notification to the user.
            /// </summary>
            public static bool? IsProductionBlankAlignmentAllowedByLicense()
            {
                // Overload with the notification turned off, for callers that only need the
                // answer.
                return IsProductionBlankAlignmentAllowedByLicense(false);
            }

            /// <summary>
            /// Answers whether the production blank must be locked to the library. It returns false
            /// with allowedDueToSystemIntegrationMode set in two cases: the zero customer and build
            /// case (unless the command line carries the debug switch), or an active system
            /// integrator feature. In every other case it returns true.
            /// </summary>
            public static bool IsProductionBlankDRMRequiredToBeLockedToLibrary(out bool allowedDueToSystemIntegrationMode)
            {
                allowedDueToSystemIntegrationMode = false;
                
                try
                {
                    if (Viewer.CustomerID == 0 && BuildInfo.BuildNumberDay == 0 && 
                        !Config.ApplicationSettings.DebugFeatureCheck && 
                        !Environment.CommandLine.Contains("/DebugLoadProductionBlankFileForPresetEncryptedCheck"))
                    {
                        allowedDueToSystemIntegrationMode = true;
                        return false;
                    }

                    // license check
                    if (Config.FeatureEnabledCheckDelegate == null)
                    {
                        throw new InvalidProgramException("FeatureEnabledCheckDelegate==null");
                    }

                    // The integrator exemption needs an expiry date strictly between now and 180
                    // days from now. Example: an expiry 90 days ahead qualifies, one 200 days
                    // ahead does not, and a missing expiry date does not either.
                    if (Config.IsFeatureEnabled("FullDentureInCADProductionBlankAddOnSystemIntegratorMode", out var featureActiveUntil) && 
                        featureActiveUntil != null && (DateTime)featureActiveUntil > DateTime.UtcNow && 
                        (DateTime)featureActiveUntil < DateTime.UtcNow + TimeSpan.FromDays(180))
                    {
                        allowedDueToSystemIntegrationMode = true;
                        return false;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Any exception is reported and the method answers true, so a failed license
                    // lookup leads to the locked behavior.
                    DentalConfig.ErrorReporting.HandleException(e);
                    return true;
                }
            }
            
            #endregion
            
            /// <summary>
            /// Parameterless constructor for XmlSerializer; AxisOcclusal starts at the default
            /// through the field initializer.
            /// </summary>
            public ProductionBlankAlignment() { }

            public ProductionBlankAlignment(string name, string filename, string visualizationFilename, string transitionAndLimitFilename, Matrix4? matrix, string dentureCAMDescriptor, Vec3? axisOcclusalIfNotDefault = null)
            {
                Name = name;
                Filename = filename;
                VisualizationFilename = visualizationFilename;
                TransitionAndLimitFilename = transitionAndLimitFilename;
                Matrix=matrix;
                DentureCAMDescriptor=dentureCAMDescriptor;
                // A null axis argument stores the default axis.
                AxisOcclusal = axisOcclusalIfNotDefault ?? AxisOcclusalDefault;
            }

            public Matrix4? Matrix
            {
                get;
                set;
            }
            /// <summary>
            /// True for any present matrix, including zero or NaN. Validate applies the stricter
            /// check.
            /// </summary>
            public bool MatrixSpecified => Matrix != null;


            public string Name
            {
                get;
                set;
            }
            public bool NameSpecified => !string.IsNullOrEmpty(Name);


            public string Filename
            {
                get;
                set;
            }
            public bool FilenameSpecified => !string.IsNullOrEmpty(Filename);


            public string VisualizationFilename
            {
                get;
                set;
            }
            public bool VisualizationFilenameSpecified => !string.IsNullOrEmpty(VisualizationFilename);
            
            
            public string TransitionAndLimitFilename
            {
                get;
                set;
            }
            public bool TransitionAndLimitFilenameSpecified => !string.IsNullOrEmpty(TransitionAndLimitFilename);


            public string DentureCAMDescriptor
            {
                get;
                set;
            }
            public bool DentureCAMDescriptorSpecified => !string.IsNullOrEmpty(DentureCAMDescriptor);


            private Vec3 m_AxisOcclusal = AxisOcclusalDefault;
            public Vec3 AxisOcclusal
            {
                get
                {
                    // NaN, infinite, zero, or single-precision equal to the default all read back
                    // as AxisOcclusalDefault. Example: setting (0,0,0) and then reading yields
                    // (0,0,-1).
                    if (m_AxisOcclusal.isNaN_Or_Infinity || m_AxisOcclusal.isZeroVector || m_AxisOcclusal.isAlmostEqual_SinglePrecision(AxisOcclusalDefault))
                    {
                        return AxisOcclusalDefault;
                    }

                    return m_AxisOcclusal;
                }
                set => m_AxisOcclusal = value;
            }
            /// <summary>
            /// Because the getter already snaps near-default values to AxisOcclusalDefault, the
            /// element is written only when the axis truly differs from the default.
            /// </summary>
            public bool AxisOcclusalSpecified => AxisOcclusal != AxisOcclusalDefault;
            


            #region Helper

            public void StoreToMetaData(ToothPart toothPartWithAssignedTeeth, bool alsoStoreMatrix)
            {
                // The jaw comes from IsUpper. A null part or an undetermined jaw throws, because
                // there is no way to choose between the upper and lower keys.
                if (toothPartWithAssignedTeeth == null || toothPartWithAssignedTeeth.IsUpper is not bool isUpperJaw)
                {
                    throw new Exception("Could not determine jaw this ToothPart belongs to");
                }

                // Unspecified strings are written as null rather than skipped, so values left over
                // from an earlier alignment on the same part are overwritten.
                toothPartWithAssignedTeeth.SetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperName : MetaDataNameForProductionBlankAlignmentLowerName, NameSpecified? Name : null);
                toothPartWithAssignedTeeth.SetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperFilename : MetaDataNameForProductionBlankAlignmentLowerFilename, FilenameSpecified ? Filename : null);
                toothPartWithAssignedTeeth.SetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperVisualizationFilename : MetaDataNameForProductionBlankAlignmentLowerVisualizationFilename, VisualizationFilenameSpecified ? VisualizationFilename : null);      
                toothPartWithAssignedTeeth.SetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperTransitionAndLimitFilename : MetaDataNameForProductionBlankAlignmentLowerTransitionAndLimitFilename, TransitionAndLimitFilenameSpecified ? TransitionAndLimitFilename : null);      
                // The preset's StoreToMetaData passes false here. That leaves the matrix key
                // unchanged, and RestorePresetPosition reads it as the part's previous alignment
                // placement.
                if (alsoStoreMatrix)
                {
                    toothPartWithAssignedTeeth.SetMeshData_Matrix4((isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperMatrix : MetaDataNameForProductionBlankAlignmentLowerMatrix), MatrixSpecified ? Matrix : null);
                }
                toothPartWithAssignedTeeth.SetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperDentureCAMDescriptor : MetaDataNameForProductionBlankAlignmentLowerDentureCAMDescriptor, DentureCAMDescriptorSpecified ? DentureCAMDescriptor : null);                
                // The axis is always written as text. RestoreFromMetaData parses it with
                // Vec3.FromString and normalizes it, so the ToString format must stay readable by
                // FromString.
                toothPartWithAssignedTeeth.SetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperAxisOcclusal : MetaDataNameForProductionBlankAlignmentLowerAxisOcclusal, AxisOcclusal.ToString());                
            }
            
            public static ProductionBlankAlignment RestoreFromMetaData(ToothPart toothPartWithAssignedTeeth)
            {
                // Null for a missing part or an undetermined jaw. Otherwise it always builds a new
                // object, even if no keys are present on the part.
                if (toothPartWithAssignedTeeth == null || toothPartWithAssignedTeeth.IsUpper is not bool isUpperJaw)
                {
                    return null;
                }

                return new ProductionBlankAlignment(
                    toothPartWithAssignedTeeth.GetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperName : MetaDataNameForProductionBlankAlignmentLowerName), 
                    toothPartWithAssignedTeeth.GetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperFilename : MetaDataNameForProductionBlankAlignmentLowerFilename), 
                    toothPartWithAssignedTeeth.GetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperVisualizationFilename : MetaDataNameForProductionBlankAlignmentLowerVisualizationFilename), 
                    toothPartWithAssignedTeeth.GetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperTransitionAndLimitFilename : MetaDataNameForProductionBlankAlignmentLowerTransitionAndLimitFilename), 
                    toothPartWithAssignedTeeth.GetMeshData_Matrix4(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperMatrix : MetaDataNameForProductionBlankAlignmentLowerMatrix),
                    toothPartWithAssignedTeeth.GetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperDentureCAMDescriptor : MetaDataNameForProductionBlankAlignmentLowerDentureCAMDescriptor),
                    Vec3.FromString(toothPartWithAssignedTeeth.GetMeshData_String(isUpperJaw ? MetaDataNameForProductionBlankAlignmentUpperAxisOcclusal : MetaDataNameForProductionBlankAlignmentLowerAxisOcclusal), AxisOcclusalDefault).GetNormalized()
                    );
            }

            public static ToothPart GetPartByType(ToothPartType partType, Jaw jaw, bool upperOrLowerJaw)
            {
                // Returns the first part of the requested type whose JawType matches the requested
                // jaw; a null jaw gives null.
                if (jaw == null)
                    return null;

                return jaw.AllPartsOfType(partType).FirstOrDefault(p => p.JawType == (upperOrLowerJaw ? JawType.Upper : JawType.Lower));
            }

            public static ToothPart GetProstheticProductionBlankAlignmentObject(Jaw jaw, bool upperOrLowerJaw)
            {
                return GetPartByType(ToothPartType.ProstheticProductionBlankAlignmentObject, jaw, upperOrLowerJaw);
            }

            public static ProductionBlankAlignment GetProstheticProductionBlankAlignment(Jaw jaw, bool upperOrLowerJaw)
            {
                var alignmentObject = GetProstheticProductionBlankAlignmentObject(jaw, upperOrLowerJaw);
                if (alignmentObject == null)
                {
                    return null;
                }

                return RestoreFromMetaData(alignmentObject);
            }
            
            public static int ClearAllProductionBlankAlignmentPartsFromScene(Jaw jaw, JawType clearOnlyTheseJaws = JawType.Both)
            {
                // Upper selects UpperTeeth and Lower selects LowerTeeth; any other value,
                // including Both, selects all teeth.
                return ClearAllProductionBlankAlignmentPartsFromScene(clearOnlyTheseJaws == JawType.Upper ? jaw.UpperTeeth : clearOnlyTheseJaws == JawType.Lower ? jaw.LowerTeeth : jaw.Teeth);
            }
            
            public static int ClearAllProductionBlankAlignmentPartsFromScene(IEnumerable<EvreNor.Tooth> ofTheseTeeth)
            {
                // Removes every part whose type is one of the production blank alignment part
                // types from each given tooth and returns how many were removed; null input gives
                // 0.
                if (ofTheseTeeth == null)
                {
                    return 0;
                }

                int numOfParts = 0;
                foreach (var t in ofTheseTeeth)
                {
                    foreach (ToothPart toothPart in t.GetAllPartsByType(ToothPartTypeCollection.ProstheticProductionBlankAlignmentParts))
                    {
                        toothPart.RemovePart();
                        numOfParts++;
                    }
                }

                return numOfParts;
            }

            public static void PlacePresetProductionBlankAlignmentPartsAccordingToAlignmentObjects(Jaw jaw)
            {
                if (jaw == null)
                {
                    return;
                }
                
                // i = 0 handles the upper jaw and i = 1 the lower jaw; a jaw without an alignment
                // object is ignored by the called method.
                for (int i=0; i<=1;i++)
                {
                    var isUpperJaw = i==0;
                    var alignmentObj = GetProstheticProductionBlankAlignmentObject(jaw, isUpperJaw);
                    PlacePresetProductionBlankAlignmentPartsAccordingToAlignmentObject(alignmentObj);
                }
            }

            public static void PlacePresetProductionBlankAlignmentPartsAccordingToAlignmentObject(ToothPart alignmentObj)
            {
                // Anything that is not a production blank alignment object is ignored.
                if (alignmentObj == null || alignmentObj.PartType != ToothPartType.ProstheticProductionBlankAlignmentObject)
                {
                    return;
                }

                // ChildObjectsRecursive yields descendants at any depth filtered to alignment part
                // types, but the loop throws for any of them that is not a direct child of
                // alignmentObj.
                var childProductionParts = alignmentObj.ChildObjectsRecursive.Where(o => o != null && o is ToothPart && ToothPartTypeCollection.ProstheticProductionBlankAlignmentParts.Contains((o as ToothPart).PartType)).Cast<ToothPart>();

                foreach (var childPart in childProductionParts)
                {
                    if (childPart.ChildObjectParent != alignmentObj)
                    {
                        throw new Exception("PlacePresetProductionBlankAlignmentPartsAccordingToAlignmentObjects: unsupported");
                    }

                    // The alignment object's world matrix is applied to the child's mesh before
                    // comparing, so both are measured in the same frame.
                    childPart.ApplyTransformationToMeshRelative(alignmentObj.MatrixToWorld);
                    
                    // Stored baseline times current world matrix gives each object's movement
                    // since the preset was applied. A missing baseline yields Matrix4.Zero, a zero
                    // product, and no correction below.
                    var alignMat = (alignmentObj.GetMeshData_Matrix4(MetaDataNameForMatrixSinceLoadFromPreset) ?? Matrix4.Zero) * alignmentObj.MatrixToWorld;
                    var currentChildMat = (childPart.GetMeshData_Matrix4(MetaDataNameForMatrixSinceLoadFromPreset) ?? Matrix4.Zero) * childPart.MatrixToWorld;
                    
                    // The correction runs only when both movements are usable and they differ
                    // beyond single precision, for example after the user moved the alignment
                    // object but not its children.
                    if (!alignMat.isNaN_Or_Infinity &&  !alignMat.isZero && 
                        !currentChildMat.isNaN_Or_Infinity &&  !currentChildMat.isZero && 
                        !alignMat.isAlmostEqual_SinglePrecision(currentChildMat))
                    {
                        // Transforms the child by the inverse of its own movement followed by the
                        // alignment object's movement, so that the child's movement since load
                        // equals the alignment object's. The assertion below verifies this after
                        // reapplying the parent matrix.
                        childPart.Transform(currentChildMat.Inverse() * alignMat);
                        childPart.ApplyTransformationToMeshRelative(alignmentObj.MatrixToWorld);
                        
                        Trace.Assert(alignMat.isAlmostEqual_SinglePrecision((childPart.GetMeshData_Matrix4(MetaDataNameForMatrixSinceLoadFromPreset) ?? Matrix4.Zero) * childPart.MatrixToWorld));
                    }
                }
            }

            #endregion
        }

        #endregion


        #region Binding

        /// <summary>
        /// User library folder: the user settings storage directory plus LibraryDirectoryName.
        /// </summary>
        public static string LibraryUserFullDirectoryName => Path.Combine(Config.ApplicationSettings.UserSettingsStorageDir,LibraryDirectoryName);

        public static string LibraryFullDirectoryName
        {
            get
            {
                try
                {
                    // The setting may be absolute or relative. A relative value is resolved
                    // against LibDir. Example: "presets/" with LibDir C:\lib becomes
                    // C:\lib\presets after slashes are turned into backslashes, trailing
                    // backslashes and spaces are trimmed, and GetFullPath runs.
                    string fullOrRelativeDirToUse = Config.ApplicationSettings.TotalProsthesisPresetsFolder;
                    if (string.IsNullOrWhiteSpace(fullOrRelativeDirToUse))
                    {
                        return null;
                    }

                    if (!Path.IsPathRooted(fullOrRelativeDirToUse))
                    {
                        fullOrRelativeDirToUse = Path.Combine(Config.ApplicationSettings.LibDir, fullOrRelativeDirToUse);
                    }

                    fullOrRelativeDirToUse = fullOrRelativeDirToUse.Replace("/", "\\").TrimEnd('\\', ' ');
                    fullOrRelativeDirToUse = Path.GetFullPath(fullOrRelativeDirToUse);
                    return fullOrRelativeDirToUse;
                }
                catch (Exception)
                {
                    // Any path error gives null, and UpdateLibraryCache then loads only the user
                    // folder.
                    return null;
                }
            }
        }

        public string Name
        {
            get;
            set;
        }
        public bool NameSpecified => !string.IsNullOrEmpty(Name);
        
        /// <summary>
        /// WARNING: all tooth-preset exporter/conversion utilities currently rely on the filename to be the same as the UID of the preset
        /// </summary>
        public string UniqueIdentifier
        {
            get;
            set;
        }
        public bool UniqueIdentifierSpecified => !string.IsNullOrEmpty(UniqueIdentifier);
        
        /// <summary>
        /// Timestamp on generator system in format "yyyy-MM-dd-HH:mm:ss"
        /// </summary>
        public bool GeneratorTimeSpecified => !string.IsNullOrEmpty(GeneratorTime);
        /// <summary>
        /// Written as local time by both constructors in the format given in the comment above.
        /// </summary>
        public string GeneratorTime
        {
            get;
            set;
        }

        public bool GeneratorInfoSpecified => !string.IsNullOrEmpty(GeneratorInfo);
        public string GeneratorInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Not serialized. LoadFromMemory sets it, so it stays null for presets generated from a
        /// scene. StoreToMetaData reads its filename, hash and content, so it needs a preset that
        /// came through LoadFromMemory.
        /// </summary>
        [XmlIgnore]
        public LibraryFileLoadedFromDisk LibraryFileInfo
        {
            get;
            private set;
        }

        public ProstheticToothSetReference LeftPosteriorSet
        {
            get;
            set;
        }
        /// <summary>
        /// A reference without an identifier counts as absent for serialization, for
        /// GetProstheticToothSetReferences and for Validate.
        /// </summary>
        public bool LeftPosteriorSetSpecified => LeftPosteriorSet != null && LeftPosteriorSet.UniqueIdentifierSpecified;

        public ProstheticToothSetReference RightPosteriorSet
        {
            get;
            set;
        }
        public bool RightPosteriorSetSpecified => RightPosteriorSet != null && RightPosteriorSet.UniqueIdentifierSpecified;

        public ProstheticToothSetReference AnteriorUpperSet
        {
            get;
            set;
        }
        public bool AnteriorUpperSetSpecified => AnteriorUpperSet != null && AnteriorUpperSet.UniqueIdentifierSpecified;

        public ProstheticToothSetReference AnteriorLowerSet
        {
            get;
            set;
        }
        public bool AnteriorLowerSetSpecified => AnteriorLowerSet != null && AnteriorLowerSet.UniqueIdentifierSpecified;

        /// <summary>
        /// Each list entry is written as a Tooth element. TeethSpecified is false for both null and
        /// an empty list.
        /// </summary>
        [XmlArrayItem("Tooth")]
        public List<Tooth> Teeth
        {
            get;
            set;
        }
        public bool TeethSpecified => Teeth != null && Teeth.Any();
        
        public CPlane OcclusalPlane
        {
            get;
            set;
        }
        /// <summary>
        /// The planes are written only when isValid holds. GeneratePresetBasedOnDentureInScene
        /// invalidates them first, so a plane that could not be derived is left out of the XML.
        /// </summary>
        public bool OcclusalPlaneSpecified => OcclusalPlane.isValid();
        
        public CPlane RapheMedianPlaneUpperJaw
        {
            get;
            set;
        }
        public bool RapheMedianPlaneUpperJawSpecified => RapheMedianPlaneUpperJaw.isValid();
        
        public CPlane LabialSurfaceLimitUpperJaw
        {
            get;
            set;
        }
        public bool LabialSurfaceLimitUpperJawSpecified => LabialSurfaceLimitUpperJaw.isValid();
        
        public CPlane LabialSurfaceLimitLowerJaw
        {
            get;
            set;
        }
        public bool LabialSurfaceLimitLowerJawSpecified => LabialSurfaceLimitLowerJaw.isValid();


        public double LabialSurfaceLimitDistanceBetweenLowerAndUpper
        {
            get
            {
                // A distance is given only when both labial planes are valid and their normals are
                // almost equal. It is the upper plane's point measured against the lower plane
                // with distanceTo. Any other case gives NaN.
                if (LabialSurfaceLimitUpperJawSpecified && LabialSurfaceLimitLowerJawSpecified)
                {
                    if (LabialSurfaceLimitUpperJaw.Normal.isAlmostEqual(LabialSurfaceLimitLowerJaw.Normal))
                    {
                        return LabialSurfaceLimitLowerJaw.distanceTo(LabialSurfaceLimitUpperJaw.Point);
                    }
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Vec3 cannot be null, so NaN marks an absent point. Generation starts every distal point
        /// at NaN, and Specified is false for NaN or infinite values, which leaves the element out
        /// of the XML.
        /// </summary>
        public Vec3 MostDistalPointUpperLeft
        {
            get;
            set;
        }
        public bool MostDistalPointUpperLeftSpecified => !MostDistalPointUpperLeft.isNaN_Or_Infinity;
        
        public Vec3 MostDistalPointLowerLeft
        {
            get;
            set;
        }
        public bool MostDistalPointLowerLeftSpecified => !MostDistalPointLowerLeft.isNaN_Or_Infinity;

        public Vec3 MostDistalPointUpperRight
        {
            get;
            set;
        }
        public bool MostDistalPointUpperRightSpecified => !MostDistalPointUpperRight.isNaN_Or_Infinity; 

        public Vec3 MostDistalPointLowerRight
        {
            get;
            set;
        }
        public bool MostDistalPointLowerRightSpecified => !MostDistalPointLowerRight.isNaN_Or_Infinity; 

        public Vec3 MostDistalPointWithoutSecondMolarUpperLeft
        {
            get;
            set;
        }
        public bool MostDistalPointWithoutSecondMolarUpperLeftSpecified => !MostDistalPointWithoutSecondMolarUpperLeft.isNaN_Or_Infinity;
        
        public Vec3 MostDistalPointWithoutSecondMolarLowerLeft
        {
            get;
            set;
        }
        public bool MostDistalPointWithoutSecondMolarLowerLeftSpecified => !MostDistalPointWithoutSecondMolarLowerLeft.isNaN_Or_Infinity;

        public Vec3 MostDistalPointWithoutSecondMolarUpperRight
        {
            get;
            set;
        }
        public bool MostDistalPointWithoutSecondMolarUpperRightSpecified => !MostDistalPointWithoutSecondMolarUpperRight.isNaN_Or_Infinity; 

        public Vec3 MostDistalPointWithoutSecondMolarLowerRight
        {
            get;
            set;
        }
        public bool MostDistalPointWithoutSecondMolarLowerRightSpecified => !MostDistalPointWithoutSecondMolarLowerRight.isNaN_Or_Infinity; 
        
        public Vec3 MolarPointUpperLeft
        {
            get
            {
                // Computed from tooth set data, not stored. Tooth 26 is position 6 in quadrant 2;
                // the other molar points use 16, 36 and 46 the same way.
                return GetToothPositionUsingToothSet(26);
            }
        }
        
        public Vec3 MolarPointUpperRight
        {
            get
            {
                return GetToothPositionUsingToothSet(16); 
            }
        }
        
        public Vec3 MolarPointLowerLeft
        {
            get
            {
                return GetToothPositionUsingToothSet(36); 
            }
        }

        public Vec3 MolarPointLowerRight
        {
            get
            {
                return GetToothPositionUsingToothSet(46);
            }
        }
        
       
        
        public Vec3 MostDistalPointLeft
        {
            get
            {
                // Picks the upper left distal point when present. The lower one replaces it when
                // the upper is missing, or when both exist and the lower lies closer to
                // MostLabialSurfaceLimit by distanceTo. If that plane is invalid, the upper point
                // is kept. Example: upper 38 and lower 36 from the limit gives the lower point.
                var mostDistalToothPosition = Vec3.NaN;

                if (MostDistalPointUpperLeftSpecified)
                {
                    mostDistalToothPosition = MostDistalPointUpperLeft;
                }

                if (MostDistalPointLowerLeftSpecified)
                {
                    if (mostDistalToothPosition.isNaN)
                    {
                        mostDistalToothPosition = MostDistalPointLowerLeft;
                    }
                    else
                    {
                        var mostLabialSurfaceLimit = MostLabialSurfaceLimit; 
                        if (mostLabialSurfaceLimit.isValid())
                        {
                            if (mostLabialSurfaceLimit.distanceTo(MostDistalPointLowerLeft) < mostLabialSurfaceLimit.distanceTo(MostDistalPointUpperLeft))
                            {
                                mostDistalToothPosition = MostDistalPointLowerLeft;
                            }
                        }
                    }
                }

                return mostDistalToothPosition;
            }
        }
        
        
        public Vec3 MostDistalPointRight
        {
            get
            {
                // Mirror of MostDistalPointLeft for the right side, with the same choice rule
                // between upper and lower.
                var mostDistalToothPosition = Vec3.NaN;

                if (MostDistalPointUpperRightSpecified)
                {
                    mostDistalToothPosition = MostDistalPointUpperRight;
                }

                if (MostDistalPointLowerRightSpecified)
                {
                    if (mostDistalToothPosition.isNaN)
                    {
                        mostDistalToothPosition = MostDistalPointLowerRight;
                    }
                    else
                    {
                        var mostLabialSurfaceLimit = MostLabialSurfaceLimit; 
                        if (mostLabialSurfaceLimit.isValid())
                        {
                            if (mostLabialSurfaceLimit.distanceTo(MostDistalPointLowerRight) < mostLabialSurfaceLimit.distanceTo(MostDistalPointUpperRight))
                            {
                                mostDistalToothPosition = MostDistalPointLowerRight;
                            }
                        }
                    }
                }

                return mostDistalToothPosition;
            }
        }

        public Vec3 MostDistalFirstMolarPositionLeft
        {
            get
            {
                // Same choice rule, applied to the tooth-set positions of 26 and 36. Without teeth
                // the result is NaN. If 26 cannot be resolved, the position of 36 is returned even
                // when it is also NaN.
                var mostDistalToothPosition = Vec3.NaN;

                if (!TeethSpecified)
                {
                    return mostDistalToothPosition;
                }
                
                var toothPositionUpperLeft = GetToothPositionUsingToothSet(26); 
                var toothPositionLowerLeft = GetToothPositionUsingToothSet(36); 

                mostDistalToothPosition = toothPositionUpperLeft;
                if (mostDistalToothPosition.isNaN)
                {
                    mostDistalToothPosition = toothPositionLowerLeft;
                }
                else
                {
                    var mostLabialSurfaceLimit = MostLabialSurfaceLimit; 
                    if (mostLabialSurfaceLimit.isValid())
                    {
                        if (mostLabialSurfaceLimit.distanceTo(toothPositionLowerLeft) < mostLabialSurfaceLimit.distanceTo(mostDistalToothPosition))
                        {
                            mostDistalToothPosition = toothPositionLowerLeft;
                        }
                    }
                }

                return mostDistalToothPosition;
            }
        }
        
        public Vec3 MostDistalFirstMolarPositionRight
        {
            get
            {
                // Right-side counterpart using teeth 16 and 46.
                var mostDistalToothPosition = Vec3.NaN;

                if (!TeethSpecified)
                {
                    return mostDistalToothPosition;
                }
                
                var toothPositionUpperRight = GetToothPositionUsingToothSet(16); 
                var toothPositionLowerRight = GetToothPositionUsingToothSet(46); 

                mostDistalToothPosition = toothPositionUpperRight;
                if (mostDistalToothPosition.isNaN)
                {
                    mostDistalToothPosition = toothPositionLowerRight;
                }
                else
                {
                    var mostLabialSurfaceLimit = MostLabialSurfaceLimit; 
                    if (mostLabialSurfaceLimit.isValid())
                    {
                        if (mostLabialSurfaceLimit.distanceTo(toothPositionLowerRight) < mostLabialSurfaceLimit.distanceTo(mostDistalToothPosition))
                        {
                            mostDistalToothPosition = toothPositionLowerRight;
                        }
                    }
                }

                return mostDistalToothPosition;
            }
        }

        
        public Vec3 MostDistalPointWithoutSecondMolarLeft
        {
            get
            {
                // Same upper-versus-lower rule as MostDistalPointLeft, applied to the points
                // recorded without the second molar.
                var mostDistalToothPositionWithoutSecondMolar = Vec3.NaN;
                
                if (MostDistalPointWithoutSecondMolarUpperLeftSpecified)
                {
                    mostDistalToothPositionWithoutSecondMolar = MostDistalPointWithoutSecondMolarUpperLeft;
                }

                if (MostDistalPointWithoutSecondMolarLowerLeftSpecified)
                {
                    if (mostDistalToothPositionWithoutSecondMolar.isNaN)
                    {
                        mostDistalToothPositionWithoutSecondMolar = MostDistalPointWithoutSecondMolarLowerLeft;
                    }
                    else
                    {
                        var mostLabialSurfaceLimit = MostLabialSurfaceLimit; 
                        if (mostLabialSurfaceLimit.isValid())
                        {
                            if (mostLabialSurfaceLimit.distanceTo(MostDistalPointWithoutSecondMolarLowerLeft) < mostLabialSurfaceLimit.distanceTo(MostDistalPointWithoutSecondMolarUpperLeft))
                            {
                                mostDistalToothPositionWithoutSecondMolar = MostDistalPointWithoutSecondMolarLowerLeft;
                            }
                        }
                    }
                }

                return mostDistalToothPositionWithoutSecondMolar;
            }
        }

        public Vec3 MostDistalPointWithoutSecondMolarRight
        {
            get
            {
                // Right-side counterpart of MostDistalPointWithoutSecondMolarLeft.
                var mostDistalToothPositionWithoutSecondMolar = Vec3.NaN;
                
                if (MostDistalPointWithoutSecondMolarUpperRightSpecified)
                {
                    mostDistalToothPositionWithoutSecondMolar = MostDistalPointWithoutSecondMolarUpperRight;
                }

                if (MostDistalPointWithoutSecondMolarLowerRightSpecified)
                {
                    if (mostDistalToothPositionWithoutSecondMolar.isNaN)
                    {
                        mostDistalToothPositionWithoutSecondMolar = MostDistalPointWithoutSecondMolarLowerRight;
                    }
                    else
                    {
                        var mostLabialSurfaceLimit = MostLabialSurfaceLimit; 
                        if (mostLabialSurfaceLimit.isValid())
                        {
                            if (mostLabialSurfaceLimit.distanceTo(MostDistalPointWithoutSecondMolarLowerRight) < mostLabialSurfaceLimit.distanceTo(MostDistalPointWithoutSecondMolarUpperRight))
                            {
                                mostDistalToothPositionWithoutSecondMolar = MostDistalPointWithoutSecondMolarLowerRight;
                            }
                        }
                    }
                }

                return mostDistalToothPositionWithoutSecondMolar;
            }
        }

        /// <summary>
        /// The labial (vestibular) surface limit of the upper jaw expressed as a point
        /// </summary>
        public Vec3 LabialSurfaceLimitCenterUpperJaw
        {
            get
            {
                // All three planes must be valid, and both the labial and raphe normals must be
                // perpendicular to the occlusal normal within FEpsilon. Otherwise the result is
                // NaN.
                if (OcclusalPlane.isValid() && LabialSurfaceLimitUpperJaw.isValid() && RapheMedianPlaneUpperJaw.isValid())
                {
                    var occNorm = OcclusalPlane.Normal.GetNormalized();
                    if (MathExtensions.IsAlmostZero(occNorm.Dot(LabialSurfaceLimitUpperJaw.Normal.GetNormalized()), MathExtensions.FEpsilon))
                    {
                        if (MathExtensions.IsAlmostZero(occNorm.Dot(RapheMedianPlaneUpperJaw.Normal.GetNormalized()), MathExtensions.FEpsilon))
                        {
                        // The origin is projected onto the labial plane, then the raphe plane,
                        // then the occlusal plane. The result always lies on the occlusal plane,
                        // and it lies on all three when the labial and raphe planes are also
                        // perpendicular to each other.
                        return OcclusalPlane.projectPoint(
                            RapheMedianPlaneUpperJaw.projectPoint(
                                LabialSurfaceLimitUpperJaw.projectPoint(Vec3.Zero))
                            );
                        }
                    }
                }

                return Vec3.NaN;
            }
        }

        /// <summary>
        /// The labial (vestibular) surface limit of the lower jaw expressed as a point
        /// </summary>
        public Vec3 LabialSurfaceLimitCenterLowerJaw
        {
            get
            {
                // Uses the upper-jaw raphe plane, because only that one median plane is stored for
                // both jaws.
                if (OcclusalPlane.isValid() && LabialSurfaceLimitLowerJaw.isValid() && RapheMedianPlaneUpperJaw.isValid())
                {
                    var occNorm = OcclusalPlane.Normal.GetNormalized();
                    if (MathExtensions.IsAlmostZero(occNorm.Dot(LabialSurfaceLimitLowerJaw.Normal.GetNormalized()), MathExtensions.FEpsilon))
                    {
                        if (MathExtensions.IsAlmostZero(occNorm.Dot(RapheMedianPlaneUpperJaw.Normal.GetNormalized()), MathExtensions.FEpsilon))
                        {
                        return OcclusalPlane.projectPoint(
                            RapheMedianPlaneUpperJaw.projectPoint(
                                LabialSurfaceLimitLowerJaw.projectPoint(Vec3.Zero))
                            );
                        }
                    }
                }

                return Vec3.NaN;
            }
        }

        public Vec3 MostLabialSurfaceLimitCenter
        {
            get
            {
                // Same three-plane intersection as the per-jaw centers, built from whichever
                // labial plane MostLabialSurfaceLimit selects.
                var mostLabialSurfaceLimit = MostLabialSurfaceLimit;
                
                if (OcclusalPlane.isValid() && mostLabialSurfaceLimit.isValid() && RapheMedianPlaneUpperJaw.isValid())
                {
                    var occNorm = OcclusalPlane.Normal.GetNormalized();
                    if (MathExtensions.IsAlmostZero(occNorm.Dot(mostLabialSurfaceLimit.Normal.GetNormalized()), MathExtensions.FEpsilon))
                    {
                        if (MathExtensions.IsAlmostZero(occNorm.Dot(RapheMedianPlaneUpperJaw.Normal.GetNormalized()), MathExtensions.FEpsilon))
                        {
                            return OcclusalPlane.projectPoint(
                                RapheMedianPlaneUpperJaw.projectPoint(
                                    mostLabialSurfaceLimit.projectPoint(Vec3.Zero))
                            );
                        }
                    }
                }

                return Vec3.NaN;
            }
        }
        
        /// <summary>
        /// The labial (vestibular) surface limit with highest distance to occlusal plane
        /// </summary>
        public CPlane MostLabialSurfaceLimit
        {
            get
            {
                // Starts invalid, so the result stays invalid when neither labial plane is valid.
                CPlane mostPalatinalLabialLimit = new CPlane();
                mostPalatinalLabialLimit.invalidate();

                if (LabialSurfaceLimitUpperJaw.isValid())
                {
                    mostPalatinalLabialLimit = LabialSurfaceLimitUpperJaw;
                }

                if (LabialSurfaceLimitLowerJaw.isValid())
                {
                    // The lower plane wins when there is no upper plane, or when its projected
                    // origin has a positive distance from the upper plane, meaning it lies on the
                    // upper plane's normal side.
                    if (!mostPalatinalLabialLimit.isValid() ||
                        mostPalatinalLabialLimit.distanceTo(LabialSurfaceLimitLowerJaw.projectPoint(Vec3.Zero)) > 0)
                    {
                        mostPalatinalLabialLimit = LabialSurfaceLimitLowerJaw;
                    }
                }

                return mostPalatinalLabialLimit;
            }
        }


        public Vec3 LabialDirection
        {
            get
            {
                // The upper jaw normal takes precedence; NaN when neither labial plane is valid.
                if (LabialSurfaceLimitUpperJaw.isValid())
                {
                    return LabialSurfaceLimitUpperJaw.Normal.GetNormalized();
                }

                if (LabialSurfaceLimitLowerJaw.isValid())
                {
                    return LabialSurfaceLimitLowerJaw.Normal.GetNormalized();
                }

                return Vec3.NaN;
            }
        }
        

        // distance between buccal tooth cusps and labial surface limit
        // requires all tooth presets to be placed inside the dental jaw model
        public double BowDimensionDistalToLabial
        {
            get
            {
                // Larger of the two sides, so the wider half of the arch decides. Example: left
                // 41.2 and right 39.8 gives 41.2; if either side is NaN the result is NaN.
                if (!double.IsNaN(BowDimensionDistalToLabialLeft) && !double.IsNaN(BowDimensionDistalToLabialRight))
                {
                    return Math.Max(BowDimensionDistalToLabialLeft, BowDimensionDistalToLabialRight);
                }
                
                return double.NaN;
            }
        }

        // distance between buccal tooth cusps and labial surface limit
        // requires all tooth presets to be placed inside the dental jaw model
        public double BowDimensionDistalToLabialWithoutSecondMolar
        {
            get
            {
                // Same maximum rule on the measurements taken without the second molar.
                if (!double.IsNaN(BowDimensionDistalToLabialWithoutSecondMolarLeft) && !double.IsNaN(BowDimensionDistalToLabialWithoutSecondMolarRight))
                {
                    return Math.Max(BowDimensionDistalToLabialWithoutSecondMolarLeft, BowDimensionDistalToLabialWithoutSecondMolarRight);
                }
                
                return double.NaN;
            }
        }

        public double BowDimensionDistalToLabialBasedOnFirstMolarPosition
        {
            get
            {
                // Same maximum rule on the measurements based on the position-6 teeth of each
                // side.
                var left = BowDimensionDistalToLabialBasedOnFirstMolarPositionLeft;
                var right = BowDimensionDistalToLabialBasedOnFirstMolarPositionRight;
                if (!double.IsNaN(left) && !double.IsNaN(right))
                {
                    return Math.Max(left, right);
                }
                
                return double.NaN;
            }
        }

        public double BowDimensionDistalToLabialBasedOnFirstMolarPositionUpper
        {
            get
            {
                // Uses the tooth-set positions of 26 and 16 against the upper labial center; both
                // must resolve, otherwise the result is NaN.
                var loc = GetToothPositionUsingToothSet(26); 
                var upper = BowDistanceToLabialLimit(loc, true);
                
                var loc2 = GetToothPositionUsingToothSet(16); 
                var upper2 = BowDistanceToLabialLimit(loc2, true);

                if (!double.IsNaN(upper) && !double.IsNaN(upper2))
                {
                    return Math.Max(upper, upper2);
                }
                
                return double.NaN;
            }
        }

        public double BowDimensionDistalToLabialBasedOnFirstMolarPositionLower
        {
            get
            {
                // Lower-jaw counterpart using 36 and 46 against the lower labial center.
                var loc = GetToothPositionUsingToothSet(36); 
                var lower = BowDistanceToLabialLimit(loc, false);
                
                var loc2 = GetToothPositionUsingToothSet(46); 
                var lower2 = BowDistanceToLabialLimit(loc2, false);
                
                if (!double.IsNaN(lower) && !double.IsNaN(lower2))
                {
                    return Math.Max(lower, lower2);
                }
                
                return double.NaN;
            }
        }

        // distance between buccal tooth cusps and labial surface limit
        // requires all tooth presets to be placed inside the dental jaw model
        public double BowDimensionDistalToLabialLeft
        {
            get
              {
                  // Projecting onto the raphe plane removes the sideways offset, and projecting
                  // onto the occlusal plane removes height, so only the front-to-back distance to
                  // the labial center remains. Example with orthogonal planes: a distal point 25
                  // mm beside and 40 mm behind the labial center measures 40.
                  if (OcclusalPlane.isValid() && RapheMedianPlaneUpperJaw.isValid() && !MostDistalPointLeft.isNaN && !MostLabialSurfaceLimitCenter.isNaN)
                    {
                        return OcclusalPlane.projectPoint(RapheMedianPlaneUpperJaw.projectPoint(MostDistalPointLeft)).distanceTo(MostLabialSurfaceLimitCenter);
                    }

                    return double.NaN;
                }
        }

        // distance between buccal tooth cusps and labial surface limit
        // requires all tooth presets to be placed inside the dental jaw model
        public double BowDimensionDistalToLabialRight
        {
            get
              {
                  // Right-side counterpart of BowDimensionDistalToLabialLeft.
                  if (OcclusalPlane.isValid() && RapheMedianPlaneUpperJaw.isValid() && !MostDistalPointRight.isNaN && !MostLabialSurfaceLimitCenter.isNaN)
                    {
                        return OcclusalPlane.projectPoint(RapheMedianPlaneUpperJaw.projectPoint(MostDistalPointRight)).distanceTo(MostLabialSurfaceLimitCenter);
                    }
                    
                    return double.NaN;
                }
        }


        // distance between buccal tooth cusps and labial surface limit (without second molars)
        // requires all tooth presets to be placed inside the dental jaw model
        public double BowDimensionDistalToLabialWithoutSecondMolarLeft
        {
            get
              {
                  // Same projection as BowDimensionDistalToLabialLeft, measured from the left
                  // point recorded without the second molar.
                  if (OcclusalPlane.isValid() && RapheMedianPlaneUpperJaw.isValid() && !MostDistalPointLeft.isNaN && !MostLabialSurfaceLimitCenter.isNaN)
                    {
                        return OcclusalPlane.projectPoint(RapheMedianPlaneUpperJaw.projectPoint(MostDistalPointWithoutSecondMolarLeft)).distanceTo(MostLabialSurfaceLimitCenter);
                    }
                    return double.NaN;
                }
        }

        // distance between buccal tooth cusps and labial surface limit (without second molars)
        // requires all tooth presets to be placed inside the dental jaw model
        public double BowDimensionDistalToLabialWithoutSecondMolarRight
        {
            get
              {
                  // Right-side version measured from the point recorded without the second molar.
                  if (OcclusalPlane.isValid() && RapheMedianPlaneUpperJaw.isValid() && !MostDistalPointWithoutSecondMolarRight.isNaN && !MostLabialSurfaceLimitCenter.isNaN)
                    {
                        return OcclusalPlane.projectPoint(RapheMedianPlaneUpperJaw.projectPoint(MostDistalPointWithoutSecondMolarRight)).distanceTo(MostLabialSurfaceLimitCenter);
                    }
                    return double.NaN;
                }
        }
        
        
        public double BowDimensionDistalToLabialBasedOnFirstMolarPositionLeft
        {
            get
              {
                  // Same projection from the closer of the left position-6 tooth-set positions.
                  if (OcclusalPlane.isValid() && RapheMedianPlaneUpperJaw.isValid() && !MostDistalFirstMolarPositionLeft.isNaN && !MostLabialSurfaceLimitCenter.isNaN)
                    {
                        return OcclusalPlane.projectPoint(RapheMedianPlaneUpperJaw.projectPoint(MostDistalFirstMolarPositionLeft)).distanceTo(MostLabialSurfaceLimitCenter);
                    }
                    return double.NaN;
                }
        }

        // distance between buccal tooth cusps and labial surface limit
        // requires all tooth presets to be placed inside the dental jaw model
        public double BowDimensionDistalToLabialBasedOnFirstMolarPositionRight
        {
            get
              {
                  // Same projection from the closer of the right position-6 tooth-set positions.
                  if (OcclusalPlane.isValid() && RapheMedianPlaneUpperJaw.isValid() && !MostDistalFirstMolarPositionRight.isNaN && !MostLabialSurfaceLimitCenter.isNaN)
                    {
                        return OcclusalPlane.projectPoint(RapheMedianPlaneUpperJaw.projectPoint(MostDistalFirstMolarPositionRight)).distanceTo(MostLabialSurfaceLimitCenter);
                    }
                    return double.NaN;
                }
        }
        
        public int? ScalingMode
        {
            get
            {
                // Combines the scaling modes defined by the installed sets that pass the version
                // check. Sets that cannot be resolved are ignored, and with none left the default
                // from the settings applies.
                return (int) GetCombinedScalingMode(GetProstheticToothSetReferences().Select(s => s.ToothSetIfAvailable).Where(s => s != null).Select(s => s.GetScalingModeDefinedByToothSet()).ToList());
            }
        }

        public int? ScalingModeCached
        {
            get
            {
                // Uses only the modes cached in the references, skipping missing ones and values
                // not defined in the enum, so it works without the sets installed.
                return (int)GetCombinedScalingMode(GetProstheticToothSetReferences().Where(s => s.ScalingModeCached != null && Enum.IsDefined(typeof(ProstheticToothScalingMode), (int)s.ScalingModeCached.Value)).Select(s => (ProstheticToothScalingMode)s.ScalingModeCached.Value).ToList());
            }
        }
        public ProstheticToothScalingMode ScalingModeForBindings
        {
            get
            {
                return (ProstheticToothScalingMode)ScalingMode;
            }
        }
        public ProstheticToothScalingMode ScalingModeCachedForBindings
        {
            get
            {
                return (ProstheticToothScalingMode)ScalingModeCached;
            }
        }

        public string IsNotUsableRightNowTooltipForBinding
        {
            get
            {
                // Validation text is wrapped in a translated template. The result is null or empty
                // when there are no issues, and null on any exception, so the binding never
                // throws.
                try
                {
                    var r = ValidateResultToString(Validate());
                    
                    if (!string.IsNullOrWhiteSpace(r))
                    {
                        return Config.Translation.StringFormat("ProstheticToothPreset.NotAllUsedToothSetsAreAvailable", r);
                    }
                 
                    return r;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// GUI icon visibility binding
        /// </summary>
        public bool IsNotUsableRightNowForBindingIconVisibility
        {
            get
            {
                // The icon is hidden entirely when the setting is off; otherwise it shows for
                // presets that cannot be used right now.
                if (!Config.ApplicationSettings.TotalProsthesisPresetsShowUsableIcon)
                {
                    return false;
                }

                return !IsUsableRightNow;
            }
        }
        
        /// <summary>
        /// Resolves every specified reference with the default checks (version yes, checksum no)
        /// and drops the ones that fail.
        /// </summary>
        [XmlIgnore]
        public List<ProstheticToothSet> AllToothSetsThatAreAvailable => GetProstheticToothSetReferences().Select(s => s.GetToothSetIfAvailable()).Where(x => x != null).ToList();

        /// <returns>true if all the required sets for this preset are available in local ToothLibrary
        /// </returns>
        public bool AllUsedToothSetsAreAvailable => GetProstheticToothSetReferences().All(s => s.GetToothSetIfAvailable() != null);

        /// <returns>true if this preset can be placed with current local ToothLibrary
        /// </returns>
        public bool IsUsableRightNow => this.IsValid && AllUsedToothSetsAreAvailable && !IsToothLibraryLocked.GetValueOrDefault(false);
        
        /// <summary>
        /// return true when any tooth set tooth library is supposed to be locked,
        /// return false when tooth sets are available and tooth library is not supposed to be locked,
        /// return null when the tooth sets are not available
        /// </summary>
        [XmlIgnore]
        public bool? IsToothLibraryLocked
        {
             get
             {
                 // Any available set that reports locked gives true immediately. Otherwise, false
                 // if at least one set gave a definite answer, and null if none did (no sets, or
                 // every set unknown).
                 bool? r = null;
                 foreach (var set in AllToothSetsThatAreAvailable)
                 {
                     var l = set.IsToothLibraryLocked;
                     if (l != null)
                     {
                         if (l.Value)
                         {
                             return true;
                         }

                         r = false;
                     }
                 }
                 
                 return r;
             }
        }

        /// <returns>true if this preset meets all requirements to be saved correctly</returns>
        public bool IsValid => (bool)Validate();
        
        /// <summary>
        /// Optional; written only when non-null. GeneratePresetBasedOnDentureInScene fills it only
        /// when the jaw contains an upper alignment object.
        /// </summary>
        public ProductionBlankAlignment ProductionBlankAlignmentUpper
        {
            get;
            set;
        }

        public bool ProductionBlankAlignmentUpperSpecified => ProductionBlankAlignmentUpper != null;
        
        public ProductionBlankAlignment ProductionBlankAlignmentLower
        {
            get;
            set;
        }

        public bool ProductionBlankAlignmentLowerSpecified => ProductionBlankAlignmentLower != null;

        /// <summary>
        /// Nullable so that "not decided" is not written to XML.
        /// GeneratePresetBasedOnDentureInScene sets it only when an alignment exists.
        /// </summary>
        public bool? AllowPresetUsageWithoutProductionBlank
        {
            get; 
            set;
        }

        public bool AllowPresetUsageWithoutProductionBlankSpecified => AllowPresetUsageWithoutProductionBlank != null;

        /// <summary>
        /// True as soon as either jaw has a production blank alignment.
        /// </summary>
        [XmlIgnore]
        public bool ShoultNotBeScaledByDefaultDueToProductionMethod => ProductionBlankAlignmentUpperSpecified || ProductionBlankAlignmentLowerSpecified;
    
        /// <summary>
        /// preview image for solely GUI rendering
        /// </summary>
        [XmlIgnore]
        public string PreviewImagePath
        {
            get
            {
                // Returns null when previews are turned off. Otherwise it checks the folder of the
                // loaded preset file first, then the user library folder, and returns only a file
                // that exists.
                if(!Config.ApplicationSettings.TotalProsthesisShowPresetPreviewInProstheticToothSetSelection)
                {
                    return null;
                }
                
                string r = PreviewImagePathInLibFolder;
                if (!string.IsNullOrEmpty(r) && File.Exists(r))
                {
                    return r;
                }

                r = PreviewImagePathInUserFolder;
                if (!string.IsNullOrEmpty(r))
                {
                    if (File.Exists(r))
                    {
                        return r;
                    }
                }

                return null;
            }
        }

        [XmlIgnore]
        public string PreviewImagePathInLibFolder
        {
            get
            {
                // The image name comes from the file the preset was loaded from, so presets
                // generated in the scene have no library preview.
                if (string.IsNullOrEmpty(FileNameIfLoadedFromDisc) || string.IsNullOrEmpty(PreviewImageFilename))
                {
                    return null;
                }
                return Path.Combine(Path.GetDirectoryName(FileNameIfLoadedFromDisc), PreviewImageFilename);
            }
        }

        [XmlIgnore]
        public string PreviewImagePathInUserFolder
        {
            get
            {
                if (string.IsNullOrEmpty(PreviewImageFilename))
                {
                    return null;
                }
                return Path.Combine(Config.ApplicationSettings.UserSettingsStorageDir, LibraryDirectoryName, PreviewImageFilename);
            }
        }

        public const string PresetPreviewImageFilenameFormat = "{0}.png";
        
        [XmlIgnore]
        public string PreviewImageFilename
        {
            get
            {
                if (string.IsNullOrEmpty(FileNameIfLoadedFromDisc))
                {
                    return null;
                }

                // Example: Preset_Anterior.xml gives Preset_Anterior.png.
                return string.Format(PresetPreviewImageFilenameFormat, Path.GetFileNameWithoutExtension(FileNameIfLoadedFromDisc));
            }
        }

        public const string PresetToolTipPreviewImageFilenameFormat = "{0}.mouseover.png";
        private byte[] _toolTipPreviewImage;

        [XmlElement(ElementName = "MouseoverImage")]
        public byte[] ToolTipPreviewImage
        {
            get
            {
                // Returns null while previews are disabled, even if a value was set.
                if (!Config.ApplicationSettings.TotalProsthesisShowPresetPreviewInProstheticToothSetSelection)
                {
                    return null;
                }
                
                // Loaded lazily from disk and cached. A read error is ignored and leaves the field
                // null, so the next get tries again. XmlSerializer also calls this getter, so
                // saving with previews enabled embeds the image bytes in the XML.
                if (_toolTipPreviewImage == null && ToolTipPreviewImagePath != null)
                {
                    try
                    {
                        _toolTipPreviewImage = File.ReadAllBytes(ToolTipPreviewImagePath);
                    }
                    catch (Exception)
                    {
                    }
                }
                return _toolTipPreviewImage;
            }
            set { _toolTipPreviewImage = value; }
        }

        public byte[] ToolTipPreviewImageOrPreview
        {
            get
            {
                // Falls back to the regular preview image when no tooltip image can be found.
                byte[] r = ToolTipPreviewImage;
                if (r != null) return r;
                return PreviewImage;
            }
        }

        [XmlIgnore]
        public string ToolTipPreviewImagePath
        {
            get
            {
                if(!Config.ApplicationSettings.TotalProsthesisShowPresetPreviewInProstheticToothSetSelection)
                {
                    return null;
                }
                
                // Search order: tooltip image next to the loaded file, then in the user library
                // folder, then the regular preview path. ToolTipPreviewImage may therefore load
                // the regular preview.
                string r = ToolTipPreviewImagePathInLibFolder;
                if (!string.IsNullOrEmpty(r))
                {
                    if (File.Exists(r))
                    {
                        return r;
                    }
                }

                r = ToolTipPreviewImagePathInUserFolder;
                if (!string.IsNullOrEmpty(r))
                {
                    if (File.Exists(r))
                    {
                        return r;
                    }
                }

                return PreviewImagePath;
            }
        }

        [XmlIgnore]
        public string ToolTipPreviewImagePathInLibFolder
        {
            get
            {
                if (string.IsNullOrEmpty(FileNameIfLoadedFromDisc) || string.IsNullOrEmpty(ToolTipPreviewImageFilename))
                {
                    return null;
                }
                return Path.Combine(Path.GetDirectoryName(FileNameIfLoadedFromDisc), ToolTipPreviewImageFilename);
            }
        }
        
        [XmlIgnore]
        public string ToolTipPreviewImagePathInUserFolder
        {
            get
            {
                if (string.IsNullOrEmpty(ToolTipPreviewImageFilename))
                {
                    return null;
                }
                return Path.Combine(Config.ApplicationSettings.UserSettingsStorageDir, LibraryDirectoryName, ToolTipPreviewImageFilename);
            }
        }

        [XmlIgnore]
        public string ToolTipPreviewImageFilename
        {
            get
            {
                if (string.IsNullOrEmpty(FileNameIfLoadedFromDisc))
                {
                    return null;
                }

                // Example: Preset_Anterior.xml gives Preset_Anterior.mouseover.png.
                return string.Format(PresetToolTipPreviewImageFilenameFormat, Path.GetFileNameWithoutExtension(FileNameIfLoadedFromDisc));
            }
        }

        /// <summary>
        /// preview image for solely GUI rendering
        /// </summary>
        public byte[] PreviewImage
        {
            get
            {
                if (!Config.ApplicationSettings.TotalProsthesisShowPresetPreviewInProstheticToothSetSelection)
                {
                    return null;
                }

                // Same lazy, retrying load as ToolTipPreviewImage. Because the property is not
                // XmlIgnore, the bytes are serialized when previews are enabled.
                if (_previewImage == null && PreviewImagePath != null)
                {
                    try
                    {
                        _previewImage = File.ReadAllBytes(PreviewImagePath);
                    }
                    catch (Exception)
                    {
                    }
                } 
                return _previewImage;
            }
            set { _previewImage = value; }
        }
        private byte[] _previewImage;

        
        [XmlIgnore]
        public int PreviewImageMaxHeight => Config.ApplicationSettings.TotalProsthesisPreviewImageMaxHeightInProstheticToothSetSelection;

        [XmlIgnore]
        public System.Windows.Media.BitmapScalingMode PreviewImageBitmapScalingMode => Config.ApplicationSettings.TotalProsthesisPreviewImageUseBitmapScalingModeHighQuality ? System.Windows.Media.BitmapScalingMode.HighQuality : System.Windows.Media.BitmapScalingMode.LowQuality;
        
        #endregion Binding

        #region ctor

        /// <summary>
        /// Serialization only
        /// </summary>
        public ProstheticToothPreset()
        {
            // XmlSerializer also runs this constructor, so every instance starts with a fresh
            // identifier, timestamp and generator info. Values present in the XML then overwrite
            // them.
            UniqueIdentifier = Guid.NewGuid().ToString();
            GeneratorTime = DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss"); 
            GeneratorInfo = Config.ApplicationSettings.VendorProductNameAndEngineBuild;
        }

        public ProstheticToothPreset(string name, IEnumerable<ToothPart> prostheticTeeth)
        {
            // The overloads taking teeth or a jaw select each tooth's prosthetic tooth part and
            // drop teeth that have none.
            GeneratePresetBasedOnDentureInScene(name,prostheticTeeth);
        }

        public ProstheticToothPreset(string name, IEnumerable<EvreNor.Tooth> teeth)
        {
            GeneratePresetBasedOnDentureInScene(name, teeth.Select(t => t[ToothPartType.ProstheticTooth]).Where(t => t != null)); 
        }

        public ProstheticToothPreset(string name, Jaw jaw)
        {
            GeneratePresetBasedOnDentureInScene(name, jaw.Teeth.Select(t => t[ToothPartType.ProstheticTooth]).Where(t => t != null));
        }

        private void GeneratePresetBasedOnDentureInScene(string name, IEnumerable<ToothPart> prostheticTeeth, string overwriteLibraryDir = null) // prostheticTeethIncludingFromFilesLoaded contains ToothParts with ProstheticToothSetUniqueIdentifier and ToothModelBowMatrix
        {
            // Requires the jaw movement lock, so that world matrices and metadata read below stay
            // consistent while they are evaluated.
            Trace.Assert(JawMovementLock.IsJawMovementLocked, "JawMovementLock is missing");

            #region Generate preset meta data

            UniqueIdentifier = Guid.NewGuid().ToString();
            Name = name;
            GeneratorTime = DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss");
            GeneratorInfo = Config.ApplicationSettings.VendorProductNameAndEngineBuild;

            #endregion Generate preset meta data

            #region Generate preset tooth set references and teeth position matrices

            // Everything derived is reset first: teeth emptied, points set to NaN, planes
            // invalidated and alignments cleared. Values that cannot be derived therefore remain
            // unspecified and are left out when saving.
            Teeth = new List<Tooth>();

            MostDistalPointUpperLeft = Vec3.NaN;
            MostDistalPointLowerLeft = Vec3.NaN;

            MostDistalPointUpperRight = Vec3.NaN;
            MostDistalPointLowerRight = Vec3.NaN;
            
            MostDistalPointWithoutSecondMolarUpperLeft = Vec3.NaN;
            MostDistalPointWithoutSecondMolarLowerLeft = Vec3.NaN;

            MostDistalPointWithoutSecondMolarUpperRight = Vec3.NaN;
            MostDistalPointWithoutSecondMolarLowerRight = Vec3.NaN;
            
            
            
            OcclusalPlane.invalidate();

            LabialSurfaceLimitUpperJaw.invalidate();
            LabialSurfaceLimitLowerJaw.invalidate();
            RapheMedianPlaneUpperJaw.invalidate();
            
            ProductionBlankAlignmentLower = null;
            ProductionBlankAlignmentUpper = null;

            ProstheticToothSet upperAnteriorSet = null, lowerAnteriorSet = null;
            ProstheticToothPreset presetContainingTheProductionBlankAlignmentParts = null;

            foreach (var prostheticTooth in prostheticTeeth.Where(tp => tp.PartType == ToothPartType.ProstheticTooth)
            )
            {
                // Only parts tagged with a tooth set identifier that resolves in the library
                // contribute a tooth entry and a set reference.
                var toothSetUid = prostheticTooth.GetMeshData_String("ProstheticToothSetUniqueIdentifier");
                if (!string.IsNullOrEmpty(toothSetUid))
                {
                    var set = ProstheticToothSet.GetToothSetByIdentifier(toothSetUid, overwriteLibraryDir);

                    if (set != null)
                    {
                        // The bow matrix times the world matrix gives the tooth's placement in
                        // world space. A missing key yields Matrix4.Zero, a zero product, and the
                        // tooth is skipped.
                        var matrix = (prostheticTooth.GetMeshData_Matrix4("ToothModelBowMatrix") ?? Matrix4.Zero) * prostheticTooth.MatrixToWorld;
                        
                        if (matrix.isNaN_Or_Infinity || matrix.isZero)
                        {
                            continue;
                        }

                        var tooth = prostheticTooth.Tooth;
                        // A tooth number already present keeps its first entry, and later parts
                        // for the same number are ignored.
                        if (tooth == null || this[tooth.ToothNumber] != null)
                        {
                            continue;
                        }
                        
                        Teeth.Add(new Tooth(tooth.ToothNumber, matrix, prostheticTooth.HashFromFileOnLoad));
                        
                        // Only the first posterior set seen on each side, and the first upper and
                        // lower anterior set, become references. Teeth from a different set are
                        // still added to Teeth. The anterior sets are also kept locally for the
                        // labial limit estimation.
                        if (set is ProstheticToothSet.PosteriorSet)
                        {
                            if (tooth.IsLeft == true && LeftPosteriorSet == null)
                            {
                                LeftPosteriorSet = new ProstheticToothSetReference(set);
                            }
                            else if (tooth.IsRight == true && RightPosteriorSet == null)
                            {
                                RightPosteriorSet = new ProstheticToothSetReference(set);
                            }
                        }
                        else if (set is ProstheticToothSet.AnteriorUpperSet)
                        {
                            if (AnteriorUpperSet == null)
                            {
                                AnteriorUpperSet = new ProstheticToothSetReference(set);
                                upperAnteriorSet = set;
                            }
                        }
                        else if (set is ProstheticToothSet.AnteriorLowerSet)
                        {
                            if (AnteriorLowerSet == null)
                            {
                                AnteriorLowerSet = new ProstheticToothSetReference(set);
                                lowerAnteriorSet = set;
                            }
                        }
                    }
                }

                // Runs for every prosthetic tooth, even one without a resolvable set, until a part
                // carrying metadata of a previously applied preset is found.
                if (presetContainingTheProductionBlankAlignmentParts == null)
                {
                    presetContainingTheProductionBlankAlignmentParts = RestorePresetObjectFromToothPartMetaData(prostheticTooth);
                }
            }

            // Sorts with Tooth.CompareTo, in jaw order.
            Teeth.Sort();

            #endregion Generate preset tooth set references

            #region Calculate ModelAnalysis and position information of tooth contact points and surface limits
            // NOTE: actually all required information could also be obtained using nearest ToothSetPositionInformation
            // However, the actually desired values can not be obtained from the stored set information.
            // Instead all interesting objects (like prosthetic teeth) would have to be clipped and analyzed by visualization techniques like ray casting.
            
            

            Scene scene = prostheticTeeth.Any() ? prostheticTeeth.First().Scene : null;
            // Scene and jaw are taken from the first part. Empty input skips all analysis, leaving
            // planes, points and alignments unspecified.
            Jaw jaw = prostheticTeeth.Any() ? prostheticTeeth.First().Jaw : null;
            if (scene != null && jaw != null)
            {
                // Jaw presence is derived from the collected tooth numbers, not from the parts
                // passed in.
                var isUpperJaw =
                    Teeth.Select(t => t.Number).Where(n => EvreNor.Tooth.IsUpperNumber(n) == true).Any();
                bool isLowerJaw = Teeth.Select(t => t.Number).Where(n => EvreNor.Tooth.IsLowerNumber(n) == true).Any();

                // Upper only gives false, lower only gives true, both gives null, and neither
                // gives false.
                bool? singleArchDentureOrFullDenture = (!isUpperJaw || !isLowerJaw)
                    ? isLowerJaw
                    : null; // full denture or non-empty jaw

                using (ProstheticModelAnalysisData analysisData = new ProstheticModelAnalysisData(scene, jaw,
                           singleArchDentureOrFullDenture))
                {
                    // WORKAROUND: use ModelAnalysis stored in scene (scene may contain user defined occlusal plane)
                    analysisData.RestoreFromMeshMetaData();

                    // Falls back to default(CPlane) when the analysis has no occlusal plane.
                    OcclusalPlane = analysisData.OcclusalPlane ?? default;
                    
                    
                    // Uses the front teeth 21 and 11 unless only the lower jaw is present, in
                    // which case it uses 31 and 41.
                    var mostDistalToothInOpposingQuadrantLeft = jaw[singleArchDentureOrFullDenture != true ? 21 : 31];
                    var mostDistalToothInOpposingQuadrantRight = jaw[singleArchDentureOrFullDenture != true ? 11 : 41];
                
                    if (mostDistalToothInOpposingQuadrantLeft != null && mostDistalToothInOpposingQuadrantRight != null)
                    {
                        var toothPartLeft = mostDistalToothInOpposingQuadrantLeft[ToothPartType.ProstheticTooth];
                        var toothPartRight = mostDistalToothInOpposingQuadrantRight[ToothPartType.ProstheticTooth];

                        if (toothPartLeft != null && toothPartRight != null)
                        {
                            // RapheMedianPlane.
                            // 1. first calculate contact point between opposing teeth located at indices 11 and 21 (alternatively using more distal opposing teeth for indices 11 and 21 might result in better statistical neutrality)
                            // With the contact point defined by the teeth APPROXIMAL contacts the resulting point must already lie on raphe plane because raphe plane IS thetooth midplane under optimal conditions. The contact point is NOT biased by incisal edges or lip lenght of opposing teeth which is not a tooth feature.
                            // Note that this assumption deliberately refers teeth midplanes to be equal with the corresponding raphe plane which is a good approx. 
                            Vec3 opposingPoint = ProstheticModelAnalysisData.EstimateApproximalContactBetweenTwoTeeth(toothPartRight, toothPartLeft); 
                            
                            if (!opposingPoint.isNaN_Or_Infinity)
                            {
                                // 2. determine the more distal opposing point
                                Func<EvreNor.Tooth, bool> isLocatedInProstheticTeethModelInSceneView6D = (EvreNor.Tooth t) => { return this[t.ToothNumber] != null; };
                                // The predicate limits the search to teeth that are part of this
                                // preset.
                                var mostDistalTooth = ProstheticModelAnalysisData.FindMostDistalToothWhichAlsoExistsInOpposingQuadrant(jaw, isLocatedInProstheticTeethModelInSceneView6D);
                                if (mostDistalTooth != null)
                                {
                                    var mostDistalOpposingTooth = jaw[EvreNor.Tooth.GetToothNumberInOpposedQuadrant(mostDistalTooth.ToothNumber)];
                                    var mostDistalTeeth = mostDistalTooth[ToothPartType.ProstheticTooth]; 
                                    var mostDistalOpposingTeeth = mostDistalOpposingTooth[ToothPartType.ProstheticTooth];
                                    if (mostDistalTeeth != null && mostDistalOpposingTeeth != null)
                                    {
                                        // Midpoint between the most distal tooth and its
                                        // counterpart in the opposing quadrant, as the back end of
                                        // the median line.
                                        var mostDistalPoint = (mostDistalTeeth.Location + mostDistalOpposingTeeth.Location) * 0.5;

                                        var opposingPointProjected = OcclusalPlane.projectPoint(opposingPoint);
                                        var mostDistalPointProjected = OcclusalPlane.projectPoint(mostDistalPoint);

                                        // Occlusal normal crossed with the back-to-front direction
                                        // in the occlusal plane gives a normal perpendicular to
                                        // both. Example: normal (0,0,1) and direction (0,1,0) give
                                        // (-1,0,0). The plane passes through the projected front
                                        // contact point.
                                        var rapheN = OcclusalPlane.Normal;
                                        rapheN = rapheN.GetNormalized();
                                        rapheN = rapheN.Cross((opposingPointProjected-mostDistalPointProjected).GetNormalized());

                                        RapheMedianPlaneUpperJaw = new CPlane(rapheN.GetNormalized(), opposingPointProjected);
                                    }
                                }
                            }
                        }
                    }
                    
                    // In-plane direction perpendicular to both the raphe and the occlusal normals;
                    // null when either plane is invalid.
                    Vec3? rapheToIncisalEdgesN = OcclusalPlane.IsValid && RapheMedianPlaneUpperJaw.IsValid ? RapheMedianPlaneUpperJaw.Normal.GetNormalized().Cross(OcclusalPlane.Normal.GetNormalized()).GetNormalized() : null; 


                    // A null anterior set is passed when no upper anterior set was found;
                    // EstimateLabialSurfaceLimit then decides the outcome, and the plane is set
                    // only when a value comes back.
                    var labialLimitUp = ProstheticModelAnalysisData.EstimateLabialSurfaceLimit(upperAnteriorSet, jaw, OcclusalPlane, rapheToIncisalEdgesN);
                    if (labialLimitUp.HasValue)
                    {
                        LabialSurfaceLimitUpperJaw = new CPlane(labialLimitUp.Value.Key, labialLimitUp.Value.Value);
                    }

                    var labialLimitDw = ProstheticModelAnalysisData.EstimateLabialSurfaceLimit(lowerAnteriorSet, jaw, OcclusalPlane, rapheToIncisalEdgesN);
                    if (labialLimitDw.HasValue)
                    {
                        LabialSurfaceLimitLowerJaw = new CPlane(labialLimitDw.Value.Key, labialLimitDw.Value.Value);
                    }

                    
                    // Distal points are measured only when an occlusal plane exists and at least
                    // one labial plane gives a direction.
                    if (OcclusalPlaneSpecified && LabialDirection.isNaN == false)
                    {
                        var distalLeftUpper = FindMostDistalToothPart(jaw, true, true);
                        var distalLeftLower = FindMostDistalToothPart(jaw, true, false);
                        var distalRightUpper = FindMostDistalToothPart(jaw, false, true);
                        var distalRightLower = FindMostDistalToothPart(jaw, false, false);

                        // The next mesial prosthetic tooth of each most distal tooth becomes the
                        // candidate for the points without the second molar.
                        var distalLeftUpperMinusOne = FindNextMesialNeighborProstheticTooth(distalLeftUpper);
                        var distalLeftLowerMinusOne = FindNextMesialNeighborProstheticTooth(distalLeftLower);
                        var distalRightUpperMinusOne = FindNextMesialNeighborProstheticTooth(distalRightUpper);
                        var distalRightLowerMinusOne = FindNextMesialNeighborProstheticTooth(distalRightLower);

                        // If that neighbor is not at position 6, the distal tooth itself is used
                        // instead. Example: distal 27 with neighbor 26 keeps 26; distal 26 with
                        // neighbor 25 falls back to 26. A null neighbor stays null.
                        if (distalLeftUpperMinusOne is {Tooth: { PositionInQuadrant: not 6}})
                        {
                            distalLeftUpperMinusOne = distalLeftUpper;
                        }
                        if (distalRightUpperMinusOne is {Tooth: { PositionInQuadrant: not 6}})
                        {
                            distalRightUpperMinusOne = distalRightUpper;
                        }
                        if (distalLeftLowerMinusOne is {Tooth: { PositionInQuadrant: not 6}})
                        {
                            distalLeftLowerMinusOne = distalLeftLower;
                        }
                        if (distalRightLowerMinusOne is {Tooth: { PositionInQuadrant: not 6}})
                        {
                            distalRightLowerMinusOne = distalRightLower;
                        }
                        
                        var occlusalN = OcclusalPlane.Normal.GetNormalized();

                        // Projects the buccal axis (negated on the right side) onto the occlusal
                        // plane and takes the in-plane direction perpendicular to it. It builds
                        // the part's bounding box oriented by the occlusal normal and that
                        // direction. It returns the box center projected onto the box plane that
                        // GetPlane gives for that direction.
                        Func<ToothPart, Vec3> alignOnOcclusal_ImageProcessingCenter = (tp) =>
                        {
                            var buccal = OcclusalPlane.projectVector(tp.Tooth.IsRight.GetValueOrDefault() ? -tp.Tooth.AxisBuccal : tp.Tooth.AxisBuccal);
                            
                            var orthogonalToBuccal = occlusalN.Cross(buccal.GetNormalized());
                            
                            var projectionN = orthogonalToBuccal.GetNormalized();

                            var boundingBox = tp.GetBoundingBoxO_XY(occlusalN, projectionN);
                            var boundingBoxPlane = boundingBox.GetPlane(projectionN);
                            var mostBuccalPoint = boundingBoxPlane.projectPoint(boundingBox.Center);

                            return mostBuccalPoint;
                        };

                        if (distalLeftUpper != null)
                        {
                            MostDistalPointUpperLeft = alignOnOcclusal_ImageProcessingCenter(distalLeftUpper);
                        }

                        if (distalLeftLower != null)
                        {
                            MostDistalPointLowerLeft = alignOnOcclusal_ImageProcessingCenter(distalLeftLower);
                        }

                        if (distalRightUpper != null)
                        {
                            MostDistalPointUpperRight = alignOnOcclusal_ImageProcessingCenter(distalRightUpper);
                        }

                        if (distalRightLower != null)
                        {
                            MostDistalPointLowerRight = alignOnOcclusal_ImageProcessingCenter(distalRightLower);
                        }
                        
                        if (distalLeftUpperMinusOne != null)
                        {
                            MostDistalPointWithoutSecondMolarUpperLeft = alignOnOcclusal_ImageProcessingCenter(distalLeftUpperMinusOne);
                        }

                        if (distalLeftLowerMinusOne != null)
                        {
                            MostDistalPointWithoutSecondMolarLowerLeft = alignOnOcclusal_ImageProcessingCenter(distalLeftLowerMinusOne);
                        }

                        if (distalRightUpperMinusOne != null)
                        {
                            MostDistalPointWithoutSecondMolarUpperRight = alignOnOcclusal_ImageProcessingCenter(distalRightUpperMinusOne);
                        }

                        if (distalRightLowerMinusOne != null)
                        {
                            MostDistalPointWithoutSecondMolarLowerRight = alignOnOcclusal_ImageProcessingCenter(distalRightLowerMinusOne);
                        }
                    }
                }
                
                // Alignments come from the jaw's alignment objects only for jaws that have teeth
                // in the preset.
                if (isUpperJaw)
                {
                    ProductionBlankAlignmentUpper = GenerateProductionBlankAlignmentBasedOnDentureInScene(jaw, true);
                }
                
                if (isLowerJaw)
                {
                    ProductionBlankAlignmentLower = GenerateProductionBlankAlignmentBasedOnDentureInScene(jaw, false);
                }


                // The usage flag is decided only when an alignment exists. The previously applied
                // preset's value takes precedence over the export setting. If neither has a value,
                // the flag stays unset.
                if (ProductionBlankAlignmentUpperSpecified || ProductionBlankAlignmentLowerSpecified)
                {
                    if (presetContainingTheProductionBlankAlignmentParts != null && presetContainingTheProductionBlankAlignmentParts.AllowPresetUsageWithoutProductionBlank is bool isUsageWithoutAlignmentProductionBlankAllowed)
                    {
                        AllowPresetUsageWithoutProductionBlank = isUsageWithoutAlignmentProductionBlankAllowed;
                    }
                    else if (Config.ApplicationSettings.TotalProsthesisPresetExportAllowPresetUsageWithoutProductionBlank != null)
                    {
                        AllowPresetUsageWithoutProductionBlank = Config.ApplicationSettings.TotalProsthesisPresetExportAllowPresetUsageWithoutProductionBlank.Value;
                    }
                }
            }

            #endregion Calculate ModelAnalysis  and position information of tooth contact points and surface limits
        }


        private ProductionBlankAlignment GenerateProductionBlankAlignmentBasedOnDentureInScene(Jaw jaw, bool upperOrLower)
        {
            // Without an alignment object in the scene, the result is null and the preset gets no
            // alignment for this jaw.
            ToothPart prostheticProductionBlankAlignmentSceneGroup = ProductionBlankAlignment.GetProstheticProductionBlankAlignmentObject(jaw, upperOrLower);
            if (prostheticProductionBlankAlignmentSceneGroup != null)
            {
                var productionBlankAlignment = ProductionBlankAlignment.RestoreFromMetaData( prostheticProductionBlankAlignmentSceneGroup);
                if (productionBlankAlignment.MatrixSpecified)
                {
                    // A stored matrix is composed with the object's world matrix into world
                    // placement; without one, identity is used. The stored matrix is therefore
                    // always specified after generation.
                    productionBlankAlignment.Matrix = productionBlankAlignment.Matrix * prostheticProductionBlankAlignmentSceneGroup.MatrixToWorld;
                }
                else
                {
                    productionBlankAlignment.Matrix = Matrix4.Identity;
                }
                return productionBlankAlignment;
            }
            
            return null;
        }

        public Tooth this[int toothNumber]
        {
            get
            {
                // Returns the first entry with the number, or null when it is absent or Teeth is
                // null.
                if (Teeth != null)
                {
                    return Teeth.FirstOrDefault(t => t.Number == toothNumber);
                }
                return null;
            }
        }

        #endregion ctor

        #region Misc

        public override string ToString()
        {
            // Used where presets are shown as plain text; may be null when no name is set.
            return Name;
        }
        
		#endregion Misc

		#region Validations
		
        public ValidateResult Validate(string overwriteLibraryDir = null)
        {
            // Collects issues for missing preset values, referenced sets, tooth matrices and
            // production blanks, each with a severity, for the tooltip, IsValid and the usable-now
            // checks. Sets are looked up in overwriteLibraryDir when given.
            var validateResult = new ValidateResult();

            const ValidateResult.VerbosityLevel defaultVerbosityLevel = ValidateResult.VerbosityLevel.Necessary;
            const ValidateResult.Severity defaultSeverity = ValidateResult.Severity.Error;

            #region mandatory values in preset itself that should always be exported

            if (!UniqueIdentifierSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "UniqueIdentifier"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!NameSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "Name"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!TeethSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "Teeth"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!LeftPosteriorSetSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "LeftPosteriorSet"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!RightPosteriorSetSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "RightPosteriorSet"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!AnteriorUpperSetSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "AnteriorUpperSet"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!AnteriorLowerSetSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "AnteriorLowerSet"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!OcclusalPlaneSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "OcclusalPlane"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!RapheMedianPlaneUpperJawSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "RapheMedianPlaneUpperJaw"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!LabialSurfaceLimitUpperJawSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "LabialSurfaceLimitUpperJaw"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!LabialSurfaceLimitLowerJawSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "LabialSurfaceLimitLowerJaw"), defaultSeverity, defaultVerbosityLevel));
            }



            if (!MostDistalPointUpperLeftSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointUpperLeft"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!MostDistalPointLowerLeftSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointLowerLeft"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!MostDistalPointUpperRightSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointUpperRight"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!MostDistalPointLowerRightSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointLowerRight"), defaultSeverity, defaultVerbosityLevel));
            }
            
            
            if (!MostDistalPointWithoutSecondMolarUpperLeftSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointWithoutSecondMolarUpperLeft"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!MostDistalPointWithoutSecondMolarLowerLeftSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointWithoutSecondMolarLowerLeft"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!MostDistalPointWithoutSecondMolarUpperRightSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointWithoutSecondMolarUpperRight"), defaultSeverity, defaultVerbosityLevel));
            }

            if (!MostDistalPointWithoutSecondMolarLowerRightSpecified)
            {
                validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "MostDistalPointWithoutSecondMolarLowerRight"), defaultSeverity, defaultVerbosityLevel));
            }

            // The labial and raphe planes must stand perpendicular to the occlusal plane within
            // FEpsilon, which LabialSurfaceLimitCenterUpperJaw and related properties also
            // require.
            if (OcclusalPlaneSpecified && LabialSurfaceLimitUpperJawSpecified)
            {
                if (!OcclusalPlane.Normal.GetNormalized().Dot(LabialSurfaceLimitUpperJaw.Normal.GetNormalized()).IsAlmostZero(MathExtensions.FEpsilon))
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation["ProstheticToothPreset.Validation.OcclusalPlaneAndLabialSurfaceLimitUpperJawNotOrthogonal"], defaultSeverity, defaultVerbosityLevel));
                }
            }

            if (OcclusalPlaneSpecified && LabialSurfaceLimitLowerJawSpecified)
            {
                if (!OcclusalPlane.Normal.GetNormalized().Dot(LabialSurfaceLimitLowerJaw.Normal.GetNormalized()).IsAlmostZero(MathExtensions.FEpsilon))
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation["ProstheticToothPreset.Validation.OcclusalPlaneAndLabialSurfaceLimitLowerJawNotOrthogonal"], defaultSeverity, defaultVerbosityLevel));
                }
            }
            
            if (OcclusalPlaneSpecified && RapheMedianPlaneUpperJawSpecified)
            {
                if (!OcclusalPlane.Normal.GetNormalized().Dot(RapheMedianPlaneUpperJaw.Normal.GetNormalized()).IsAlmostZero(MathExtensions.FEpsilon))
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation["ProstheticToothPreset.Validation.OcclusalPlaneAndRapheMedianPlaneUpperJawNotOrthogonal"], defaultSeverity, defaultVerbosityLevel));
                }
            }

            #endregion mandatory values in preset itself that should always be exported

            #region validate information in sets referenced by preset

            foreach (var s in GetProstheticToothSetReferences())
            {
                if (!s.UniqueIdentifierSpecified)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(s, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "UniqueIdentifier"), defaultSeverity, defaultVerbosityLevel));
                }

                // A missing checksum or cached scaling mode is only a warning, since the preset
                // can still be placed without them.
                if (!s.ChecksumSpecified)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(s, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "Checksum"), ValidateResult.Severity.Warning, defaultVerbosityLevel));
                }

                if (!s.ScalingModeCachedSpecified)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(s, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "ScalingModeCached"), ValidateResult.Severity.Warning, defaultVerbosityLevel));
                }

                // Looks the set up without the version filter of GetToothSetIfAvailable, so an
                // incompatible version is reported as such and not as a missing set.
                var loadedSet = ProstheticToothSet.GetToothSetByIdentifier(s.UniqueIdentifier, overwriteLibraryDir);

                if (loadedSet != null)
                {
                    if (!loadedSet.IsVersionCompatible(s.Version))
                    {
                        validateResult.Issues.Add(new ValidateResult.Issue(loadedSet, Config.Translation.StringFormat("ProstheticToothPreset.Validation.ProstheticToothSet.Version.IncompatibleWithInstalled", s.Version, loadedSet.Version), defaultSeverity, defaultVerbosityLevel));
                    }

                    if (s.ChecksumSpecified)
                    {
                        var loadedSetChecksum = loadedSet.Checksum(true);
                        if (s.Checksum != loadedSetChecksum)
                        {
                            // Only the first eight characters of each checksum, followed by an
                            // ellipsis, go into the message.
                            string l = s.Checksum.Substring(0, 8); if (!string.IsNullOrEmpty(l)) l += "…";
                            string r = loadedSetChecksum.Substring(0, 8); if (!string.IsNullOrEmpty(r)) r += "…";

                            validateResult.Issues.Add(new ValidateResult.Issue(loadedSet, Config.Translation.StringFormat("ProstheticToothPreset.Validation.ProstheticToothSet.Checksum.MismatchWithInstalled", l, r), ValidateResult.Severity.Warning, defaultVerbosityLevel));
                        }
                    }

                    // validate if referenced tooth set library is locked                   
                    var isToothLibraryLocked = loadedSet.IsToothLibraryLocked;
                    // A locked library is an error, matching the locked check in IsUsableRightNow
                    // and GetAvailablePresets.
                    if (isToothLibraryLocked == true)
                    {
                        validateResult.Issues.Add(new ValidateResult.Issue(s, Config.Translation.StringFormat("ProstheticToothLibraryLockedNotification", loadedSet.Name), defaultSeverity, defaultVerbosityLevel));
                    }
                }
                else if (s.UniqueIdentifierSpecified)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(s, Config.Translation.StringFormat("ProstheticToothPreset.Validation.ProstheticToothSet.NotInstalled", s.UniqueIdentifier), ValidateResult.Severity.Warning, defaultVerbosityLevel));
                }
            }

            #endregion validate information in sets referenced by preset

            #region validate teeth position matrices

            if (TeethSpecified)
            {
                foreach (var tooth in Teeth)
                {
                    if (!tooth.NumberSpecified)
                    {
                        validateResult.Issues.Add(new ValidateResult.Issue(tooth, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "Number"), defaultSeverity, defaultVerbosityLevel));
                    }

                    if (!tooth.TransformationMatrixSpecified)
                    {
                        validateResult.Issues.Add(new ValidateResult.Issue(tooth, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "TransformationMatrix"), defaultSeverity, defaultVerbosityLevel));
                    }
                    else
                    {
                        // Det3 is the determinant of the rotation and scale part. Zero means a
                        // flattened tooth; a negative value means a mirror, for example
                        // diag(1,1,-1) gives -1.
                        if (tooth.TransformationMatrix.Value.Det3 == 0)
                        {
                            validateResult.Issues.Add(new ValidateResult.Issue(tooth, Config.Translation["ProstheticToothPreset.Validation.Tooth.TransformationMatrix.Det3IsZero"], defaultSeverity, defaultVerbosityLevel));
                        }
                        else if (tooth.TransformationMatrix.Value.Det3 < 0)
                        {
                            // using reflections is not allowed because it would be the unique assumption that preset tooth to model mappings might contain reflections, but dows not checks for valid chirality everywhere
                            validateResult.Issues.Add(new ValidateResult.Issue(tooth, Config.Translation["ProstheticToothPreset.Validation.Tooth.TransformationMatrix.Det3IsNegative"], defaultSeverity, defaultVerbosityLevel));
                        }
                    }

                    if (!tooth.ChecksumSpecified)
                    {
                        validateResult.Issues.Add(new ValidateResult.Issue(tooth, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "Checksum"), ValidateResult.Severity.Warning, defaultVerbosityLevel));
                    }
                }
            }

            #endregion validate teeth position matrices
            
            #region Production Blank

            if (ProductionBlankAlignmentUpperSpecified)
            {
                // A blank matrix is invalid when missing, NaN or infinite, zero, or not a proper
                // orientation (Det3 at most zero). A missing file name is also an error.
                if (!ProductionBlankAlignmentUpper.MatrixSpecified || (ProductionBlankAlignmentUpper.Matrix.Value.isNaN_Or_Infinity || ProductionBlankAlignmentUpper.Matrix.Value.isZero || ProductionBlankAlignmentUpper.Matrix.Value.Det3 <= 0))
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation["ProstheticToothPreset.Validation.ProductionBlankAlignmentUpper.Matrix.Invalid"], defaultSeverity, defaultVerbosityLevel));
                }
           
                if (!ProductionBlankAlignmentUpper.FilenameSpecified)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "ProductionBlankAlignmentUpper/Filename"), defaultSeverity, defaultVerbosityLevel));
                }
            }
            
            if (ProductionBlankAlignmentLowerSpecified)
            {
                if (!ProductionBlankAlignmentLower.MatrixSpecified || (ProductionBlankAlignmentLower.Matrix.Value.isNaN_Or_Infinity || ProductionBlankAlignmentLower.Matrix.Value.isZero || ProductionBlankAlignmentLower.Matrix.Value.Det3 <= 0))
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation["ProstheticToothPreset.Validation.ProductionBlankAlignmentLower.Matrix.Invalid"], defaultSeverity, defaultVerbosityLevel));
                }

                if (!ProductionBlankAlignmentLower.FilenameSpecified)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(this, Config.Translation.StringFormat("ProstheticToothPreset.Validation.NotSpecified", "ProductionBlankAlignmentLower/Filename"), defaultSeverity, defaultVerbosityLevel));
                }
            }


            #endregion
            
            return validateResult;
        }

        public static string ValidateResultIssueToString(ValidateResult.Issue issue)
        {
            // The entry prefix names a tooth number or a set identifier. The result has the shape
            // "SEVERITY:<prefix> message", where the prefix starts with a space and ends with a
            // colon, or is empty for other entries.
            string issueEntryString = "";

            if (issue.Entry != null && issue.Entry is Tooth)
            {
                var entry = issue.Entry as Tooth;
                issueEntryString = Config.Translation.StringFormat("ToothNumberHint", entry.NumberSpecified ? I18nProvider.GetToothNumberForDisplay(entry.Number) : "?");
                issueEntryString = string.Format(" {0}:", issueEntryString);
            }
            else if (issue.Entry != null && issue.Entry is ProstheticToothSet)
            {
                var entry = issue.Entry as ProstheticToothSet;
                issueEntryString = Config.Translation.StringFormat(" {0} '{1}':", Config.Translation["ProstheticToothModelEditor.ToothSet"], entry.UniqueIdentifier);
            }
            else if (issue.Entry != null && issue.Entry is ProstheticToothSetReference)
            {
                var entry = issue.Entry as ProstheticToothSetReference;
                issueEntryString = Config.Translation.StringFormat(" {0} '{1}':", Config.Translation["ProstheticToothModelEditor.ToothSet"], entry.UniqueIdentifier);
            }

            return string.Format("{0}:{1} {2}", issue.Severity.ToString().ToUpper(), issueEntryString, issue.Message);
        }

        public static string ValidateResultToString(ValidateResult result)
        {
            // All issues are joined with CRLF inside a translated template; null when there are
            // none.
            if (result.Issues.Any())
            {
                return Config.Translation.StringFormat(
                    "ProstheticToothPreset.ValidationFailed",
                    string.Join("\r\n",result.Issues.Select(i => ValidateResultIssueToString(i))));
            }
            return null;
        }
        
        #endregion Validations

        #region Utility functionality

        public List<ProstheticToothSetReference> GetProstheticToothSetReferences()
        {
            // Fixed order: left posterior, right posterior, upper anterior, lower anterior.
            // References without an identifier are skipped, so the list holds between zero and
            // four entries.
            var result = new List<ProstheticToothSetReference>();
            if (LeftPosteriorSetSpecified)
            {
                result.Add(LeftPosteriorSet);
            }

            if (RightPosteriorSetSpecified)
            {
                result.Add(RightPosteriorSet);
            }

            if (AnteriorUpperSetSpecified)
            {
                result.Add(AnteriorUpperSet);
            }

            if (AnteriorLowerSetSpecified)
            {
                result.Add(AnteriorLowerSet);
            }

            return result;
        }

        public ProstheticToothSetReference GetProstheticToothSetReferenceByToothNumber(int toothNumber)
        {
            // Invalid numbers give null. Molars and premolars map to the posterior set of their
            // side as seen from the patient; all other teeth map to the anterior set of their jaw.
            if (EvreNor.Tooth.INVALID_TOOTH_NUMBER(toothNumber))
            {
                return null;
            }

            ProstheticToothSetReference result = null;

            if (EvreNor.Tooth.IsMolarOrPremolar(toothNumber))
            {
                result = EvreNor.Tooth.IsLeftNumberFromPatientView(toothNumber)==true ? LeftPosteriorSet : RightPosteriorSet;
            }
            else
            {
                result = EvreNor.Tooth.TOOTH_NUMBER_IS_UPPER_JAW(toothNumber) ? AnteriorUpperSet : AnteriorLowerSet;
            }

            // A reference that exists but has no identifier is treated as absent.
            if (result is {UniqueIdentifierSpecified: false})
            {
                return null;
            }

            return result;
        }

        private ProstheticToothScalingMode GetCombinedScalingMode(List<ProstheticToothScalingMode> modes)
        {
            // Undefined is replaced by the settings default, and duplicates are removed before
            // sorting. Example with default Always: [Optional, Undefined] becomes a two-element
            // list, which gives Always if sorting places Always before Optional.
            var defaultMode = ProstheticToothSet.GetDefaultScalingModeForProstheticToothFromSettings();
            var result = modes.Select(m => (int)m == (int)ProstheticToothScalingMode.Undefined ? defaultMode : m).Distinct().ToList(); // replace Undefined with default mode
            result.Sort();

            // Precedence: empty list gives the default, any Forbidden wins, a single mode is
            // returned as is, exactly Always plus Optional gives Always, and any other mix falls
            // back to the default.
            if (!result.Any())
            {
                return defaultMode;
            }
            else if (result.Any(m => m == ProstheticToothScalingMode.Forbidden))
            {
                return ProstheticToothScalingMode.Forbidden;
            }
            else if (result.Count() == 1)
            {
                return result.First();
            }
            else if (result.SequenceEqual(new List<ProstheticToothScalingMode> {ProstheticToothScalingMode.Always, ProstheticToothScalingMode.Optional}))
            {
                return ProstheticToothScalingMode.Always;
            }

            return defaultMode;
        }

        public static ProstheticToothPreset LoadFromFile(string fullFilename)
        {
            // The file is read through LibraryFileLoadedFromDisk. Deserialization errors are not
            // caught here; UpdateLibraryCache catches them per file.
            return LoadFromMemory(new LibraryFileLoadedFromDisk(fullFilename, true));
        }

        /// <summary>
        /// In contrast to LoadFromFile there should be no direct file access but just an deserialization from string
        /// </summary>
        public static ProstheticToothPreset LoadFromMemory(LibraryFileLoadedFromDisk loadedLibraryCopyWithStoredContent)
        {
            if (loadedLibraryCopyWithStoredContent == null)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not load null ProstheticToothPreset");
                return null;
            }

            // A file that failed to load is traced and gives null instead of an exception.
            if (loadedLibraryCopyWithStoredContent.FailedToLoad)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not load " + loadedLibraryCopyWithStoredContent.Filename);
                return null;
            }
    
            using (var stream = new MemoryStream(loadedLibraryCopyWithStoredContent.Content))
            {
                // Deserializes from the stored bytes only. A preset without an identifier is
                // rejected, and the file info is attached so that StoreToMetaData can later embed
                // name, hash and content.
                var serializer = Config.GetXmlSerializer(typeof(ProstheticToothPreset));
                var preset = (serializer.Deserialize(stream)) as ProstheticToothPreset;
                
                if (!preset.UniqueIdentifierSpecified)
                {
                    System.Diagnostics.Trace.WriteLine("Error: missing UniqueIdentifier in " + loadedLibraryCopyWithStoredContent.Filename);
                    return null;
                }

                preset.LibraryFileInfo = loadedLibraryCopyWithStoredContent;
                
                return preset;
            }
        }

        private void GenerateXML(Stream xmlOutputStream)
        {
            // A null stream writes nothing.
            if (xmlOutputStream == null)
            {
                return;
            }

            var settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = false,
            };
            
            // Disposing the writer flushes it, so the stream holds the complete indented XML,
            // declaration included, when the method returns.
            using (var writer = XmlWriter.Create(xmlOutputStream, settings))
            {
                var serializer = Config.GetXmlSerializer(typeof(ProstheticToothPreset));
                serializer.Serialize(writer, this);
            }
        }

        private string GenerateXMLAsUtf8String()
        {
            using (var stream = new MemoryStream())
            {
                GenerateXML(stream);
                // Decodes the serialized bytes as UTF-8 text.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public void SaveToFile(string presetFile)
        {
            // Serializing into memory first means a serialization error throws before the target
            // file is opened, so an existing file is not truncated. FileMode.Create then
            // overwrites it.
            using (var memorystream = new MemoryStream())
            {
                GenerateXML(memorystream);
                memorystream.Seek(0, SeekOrigin.Begin);

                using (var fileStream = new FileStream(presetFile, FileMode.Create, FileAccess.Write))
                {
                    memorystream.CopyTo(fileStream);
                }
            }
        }

        /// <summary>
        /// Path of the file the preset was loaded from, or null for presets not loaded from disk;
        /// the preview image names are derived from it.
        /// </summary>
        [XmlIgnore]
        public string FileNameIfLoadedFromDisc => LibraryFileInfo == null ? null : LibraryFileInfo.Filename;

        /// <summary>
        /// WORKAROUND to have SimpleViewModelMapper working for Viewer 6D2: do not support multiple groupings but at least the all entries group
        /// </summary>
        public ICollection<string> CategoriesForGrouping => new List<string>() { Config.Translation["LibraryFavoritesControl.AllEntries"] }; // see LibraryThumbnailsGroupingModel

        #endregion Utility functionality
        
        
        #region Library functionality

        /// <summary>
        /// Folder name used under the user settings storage directory for presets and their preview
        /// images.
        /// </summary>
        public const string LibraryDirectoryName = "prosthetictoothpresets";

        public string GenerateFilename(string pathToUse= null, bool avoidDuplicatesInPath = true, bool usePresetNameInsteadOfUIDList = true)
        {
            // Defaults to the user library folder.
            if (string.IsNullOrEmpty(pathToUse))
            {
                pathToUse = LibraryUserFullDirectoryName;
            }
            
            // Each run of characters other than letters, digits, comma, dot, minus and plus
            // becomes one underscore. Example: name "Set A/B" gives Preset_Set_A_B.xml; if that
            // exists, Preset_Set_A_B_1.xml, then _2 and so on.
            var invalidChars = new Regex("[^A-Za-z0-9,\\.\\-\\+]+", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            const string invalidCharReplacement = "_";

            var uids = GetProstheticToothSetReferences().Where(lib => (lib != null)).Select(lib => invalidChars.Replace(lib.UniqueIdentifier, invalidCharReplacement)).Where(uid => !string.IsNullOrEmpty(uid)).ToList();
            var uidList = string.Join("_", uids);
            var presetName = invalidChars.Replace(Name, invalidCharReplacement);
            // Either the sanitized preset name or the underscore-joined sanitized set identifiers
            // becomes the file name stem.
            var usedId = usePresetNameInsteadOfUIDList ? presetName: uidList;

            var filenameReferenceTemplate = "Preset_{0}{1}.xml";
            var filename = string.Format(filenameReferenceTemplate, usedId, "");

            if (avoidDuplicatesInPath)
            {
                int collisionOffset = 0;
                while (File.Exists(Path.Combine(pathToUse, filename)))
                {
                    filename = string.Format(filenameReferenceTemplate, usedId, "_" + (++collisionOffset));
                }
            }

            return Path.Combine(pathToUse, filename);
        }
        
        public static void UpdateLibraryCache(string overwriteLibDir, string overwriteLibDirUserDir, bool forceUpdate, DentalBaseDotNet.AsyncOperationWatchDog cancelWatchDog = null)
        {
            // Files named like the default tooth set files are skipped, because those are tooth
            // sets and not presets.
            var ignoreFilenames = new HashSet<string>();
            ignoreFilenames.Add(ProstheticToothSet.PosteriorSet.DefaultFilename + ".xml");
            ignoreFilenames.Add(ProstheticToothSet.AnteriorUpperSet.DefaultFilename + ".xml");
            ignoreFilenames.Add(ProstheticToothSet.AnteriorLowerSet.DefaultFilename + ".xml");
            
            // All cache state is read and replaced under the _AllPresets lock; GetAvailablePresets
            // calls this while already holding the same lock, which Monitor allows.
            lock (_AllPresets)
            {
                bool updateCache = false;
                var libDirToUse = !string.IsNullOrEmpty(overwriteLibDir) ? overwriteLibDir : LibraryFullDirectoryName;
                var newCachedLibDirToDirectoryInfo = libDirToUse != null ? new DirectoryInfo(libDirToUse) : null;
                var newCachedLibUserDirToDirectoryInfo = new DirectoryInfo(!string.IsNullOrEmpty(overwriteLibDirUserDir) ? overwriteLibDirUserDir : LibraryUserFullDirectoryName);

                // The user folder comes first, so it is also loaded first and its presets win
                // identifier clashes over the library folder.
                foreach (var dirInfo in new List<DirectoryInfo> {newCachedLibUserDirToDirectoryInfo, newCachedLibDirToDirectoryInfo}.Where(d => d != null))
                {
                    var newDir = dirInfo.FullName.TrimEnd('\\');
                    bool isLibDir = dirInfo == newCachedLibDirToDirectoryInfo;
                    var currentDir = dirInfo == newCachedLibDirToDirectoryInfo ? _CachedLibaryDir?.TrimEnd('\\') : _CachedLibaryUserDir?.TrimEnd('\\');
                    var currentDirTimeStamp = isLibDir ? _CachedLibaryDirTimeStamp : _CachedLibaryUserDirTimeStamp;

                    // A reload is needed when a folder path changed, a reload is forced, or the
                    // folder's last write time differs from the one cached.
                    if (String.Compare(newDir, currentDir, StringComparison.InvariantCultureIgnoreCase) != 0 || forceUpdate || currentDirTimeStamp != dirInfo.LastWriteTimeUtc)
                    {
                        // A folder that was never cached and does not exist does not trigger a
                        // reload; otherwise a missing folder would cause a full reload on every
                        // call.
                        if ((currentDir != null) || dirInfo.Exists)
                        {
                            updateCache = true;
                            break;
                        }
                    }
                }

                if (updateCache)
                {
                    // A reload always rebuilds both folders from scratch; the cached paths are
                    // cleared until each folder loads again.
                    _AvailablePresets.Clear();
                    _AllPresets.Clear();
                    _CachedLibaryDir = null;
                    _CachedLibaryUserDir = null;

                    var directoriesToLoad = new List<DirectoryInfo> {newCachedLibUserDirToDirectoryInfo, newCachedLibDirToDirectoryInfo };
                    
                    foreach (var dirInfo in directoriesToLoad)
                    {
                        if (dirInfo == null || !dirInfo.Exists)
                        {
                            continue;
                        }

                        try
                        {
                            // Searches all .xml files in the folder and its subfolders, except the
                            // skipped tooth set file names.
                            foreach (var fileInfo in dirInfo.EnumerateFiles("*.xml", SearchOption.AllDirectories).Where(f => !ignoreFilenames.Contains(f.Name.ToLower())))
                            {
                                // On cancellation the cache is emptied before throwing, so no
                                // half-loaded list is left behind.
                                if (cancelWatchDog != null && cancelWatchDog.CancellationPending)
                                {
                                    ClearLibraryCache();
                                    throw new UserBreakException();
                                }
                                ProstheticToothPreset preset = null;
                                try
                                {
                                    preset = LoadFromFile(fileInfo.FullName);
                                }
                                catch (Exception)
                                {
                                    // A file that cannot be parsed is skipped silently.
                                    continue;
                                }

                                if (preset == null || !preset.UniqueIdentifierSpecified)
                                {
                                    continue;
                                }

                                // For a repeated identifier the first preset stays available and
                                // later ones are only logged, yet every loaded preset is added to
                                // _AllPresets.
                                if (!_AvailablePresets.ContainsKey(preset.UniqueIdentifier))
                                {
                                    _AvailablePresets.Add(preset.UniqueIdentifier, preset);
                                }
                                else
                                {
                                    ErrorReporting.AddSessionEvent("ProstheticToothPreset.UpdateLibraryCache: ignoring " + preset.LibraryFileInfo.Filename + " because UniqueIdentifier '" + preset.UniqueIdentifier + "' is not unique");
                                }

                                _AllPresets.Add(preset);
                            }

                            // The folder is recorded only after its enumeration completes, so a
                            // folder that failed stays uncached and is retried on the next call.
                            if (dirInfo == newCachedLibDirToDirectoryInfo)
                            {
                                _CachedLibaryDir = dirInfo.FullName.TrimEnd('\\');
                                _CachedLibaryDirTimeStamp = dirInfo.LastWriteTimeUtc;
                            }
                            else
                            {
                                _CachedLibaryUserDir = dirInfo.FullName.TrimEnd('\\');
                                _CachedLibaryUserDirTimeStamp = dirInfo.LastWriteTimeUtc;
                            }
                        }
                        catch (UserBreakException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Errors reading a folder are traced in unit test and library tester
                            // modes. Outside tester mode they are shown to the user and reported,
                            // and loading continues with the next folder.
                            if (Config.ApplicationSettings.UnitTestMode || Config.ApplicationSettings.LibraryTesterMode)
                            {
                                System.Diagnostics.Trace.WriteLine(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                            }
                            
                            if (!Config.ApplicationSettings.LibraryTesterMode)
                            {
                                SolverenMessageBox.Show(Config.Translation["ProstheticToothPreset.ErrorInitializingLibrary"]);
                                DentalConfig.ErrorReporting.HandleException(ex);
                            }
                        }
                    }
                }
            }
        }

        public static void ClearLibraryCache()
        {
            lock (_AllPresets)
            {
                // Clearing the paths makes the next UpdateLibraryCache reload any folder that
                // exists, even with unchanged timestamps.
                _CachedLibaryDir = null;
                _CachedLibaryUserDir = null;

                _AvailablePresets.Clear();
                _AllPresets.Clear();
            }
        }

        public static List<ProstheticToothPreset> GetAvailablePresets(string overwriteLibDir = null, string overwriteLibDirUserDir = null, bool? singleArchDentureOrFullDenture = null, Func<ProstheticToothPreset, bool> filterOrNull = null)
        {
            lock (_AllPresets)
            {
                // Refreshes the cache without forcing a reload, then filters under the same lock.
                UpdateLibraryCache(overwriteLibDir, overwriteLibDirUserDir, false);

                // Filters by reconstruction type when one is given and by the optional delegate.
                // Presets whose libraries report locked are removed, while an unknown lock state
                // (null) is kept.
                var result = _AvailablePresets.Values.Where(s => (!singleArchDentureOrFullDenture.HasValue || s.IsAvailableForReconstructionType(singleArchDentureOrFullDenture.Value, overwriteLibDir)) && (filterOrNull == null || filterOrNull(s)) && s.IsToothLibraryLocked != true).ToList();

                
                var naturalSortComparer = new NaturalStringComparer();
                // Natural string order by name, so Preset 2 sorts before Preset 10.
                result.Sort((ProstheticToothPreset a, ProstheticToothPreset b) =>
                {
                    return naturalSortComparer.Compare(a.Name, b.Name);
                });
                
                return result;
            }
        }

        /// <summary>
        /// Checks whether all available tooth sets of this preset can be used for the reconstruction type.
        /// </summary>
        /// <param name="singleArchDentureOrFullDenture">true: upper jaw only; false: lower jaw only, null: all sets are required</param>
        public bool IsAvailableForReconstructionType(bool singleArchDentureOrFullDenture, string overwriteLibDir = null)
        {
            // Sets that cannot be resolved are left out rather than failing the check. A preset
            // with no resolvable sets therefore counts as available.
            return new List<ProstheticToothSet>
            {
                LeftPosteriorSet?.GetToothSetIfAvailable(overwriteLibraryDir: overwriteLibDir),
                RightPosteriorSet?.GetToothSetIfAvailable(overwriteLibraryDir: overwriteLibDir),
                AnteriorUpperSet?.GetToothSetIfAvailable(overwriteLibraryDir: overwriteLibDir),
                AnteriorLowerSet?.GetToothSetIfAvailable(overwriteLibraryDir: overwriteLibDir)
            }.Where(s => s != null).All(s => s.IsAvailableForReconstructionType(singleArchDentureOrFullDenture));
        }

        public ToothPart FindMostDistalToothPart(Jaw jaw, bool leftOrRight, bool upperOrLower)
        {
            // Scans positions 8 down to 1 in the quadrant chosen by side and jaw: left upper 2,
            // left lower 3, right upper 1, right lower 4. Example: preset teeth up to 27 on the
            // upper left return the prosthetic part of tooth 27.
            for (int toothNumberInQuadrant = 8; toothNumberInQuadrant > 0; toothNumberInQuadrant--)
            {
                int correspondingJaw = leftOrRight ? (upperOrLower ? 2 : 3) : (upperOrLower ? 1 : 4);
                int toothNumber = toothNumberInQuadrant + correspondingJaw * 10;

                // A tooth counts only if it is both in the preset and has a prosthetic tooth part
                // in the scene.
                var t = this[toothNumber];
                if (t != null)
                {
                    var tooth = jaw[toothNumber];
                    if (tooth != null)
                    {
                        var p = tooth[ToothPartType.ProstheticTooth];
                        if (p != null)
                        {
                            return p;
                        }
                    }
                }
            }

            return null;
        }

        public ToothPart FindNextMesialNeighborProstheticTooth(ToothPart toothPart)
        {
            if (toothPart == null)
            {
                // Walks MesialNeighbor links until a tooth with a prosthetic part is found,
                // skipping gaps; null when none is found.
                return null; // base condition not satisfied
            }
            var t = toothPart.Tooth;
            
            while (t != null)
            {
                t = t.MesialNeighbor;
                if (t != null)
                {
                    var p = t[ToothPartType.ProstheticTooth];
                    if (p != null)
                    {
                        return p; // base condition satisfied
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Meta data is stored in format according to parsing in AutoSetApply()
        /// </summary>
        public void StoreToMetaData(ToothPart toothPartInPresetPosition)
        {
            // Writes the preset identity together with its whole file content in base64, so the
            // scene can rebuild the preset without the library. MatrixFromWorld becomes the
            // baseline for MatrixSinceLoadFromPreset.
            toothPartInPresetPosition.SetMeshData_String(MetaDataNameForUniqueIdentifier, UniqueIdentifier);
            toothPartInPresetPosition.SetMeshData_String(MetaDataNameForLibraryFileInfoFilename, LibraryFileInfo.Filename);
            toothPartInPresetPosition.SetMeshData_String(MetaDataNameForLibraryFileInfoHash, LibraryFileInfo.Hash);
            toothPartInPresetPosition.SetMeshData_String(MetaDataNameForLibraryFileInfoContent, Convert.ToBase64String(LibraryFileInfo.Content));
            toothPartInPresetPosition.SetMeshData_Matrix4(MetaDataNameForMatrixSinceLoadFromPreset, toothPartInPresetPosition.MatrixFromWorld);

            // Alignment parts also receive the alignment fields of their own jaw. The matrix is
            // not written, so an earlier matrix key on the part is kept.
            if (ToothPartTypeCollection.ProstheticProductionBlankAlignmentParts.Contains(toothPartInPresetPosition.PartType))
            {
                if (ProductionBlankAlignmentUpperSpecified)
                {
                    if (toothPartInPresetPosition.IsUpper == true)
                    {
                        ProductionBlankAlignmentUpper.StoreToMetaData(toothPartInPresetPosition, false);
                    }
                }

                if (ProductionBlankAlignmentLowerSpecified)
                {
                    if (toothPartInPresetPosition.IsLower == true)
                    {
                        ProductionBlankAlignmentLower.StoreToMetaData(toothPartInPresetPosition, false);
                    }
                }
            }
        }

        public static ProstheticToothPreset GetPresetForToothPartFromMetaDataIfAvailable(ToothPart tp, bool onlyIfHashMatches, string overrideLibDir = null, string overwriteLibDirUserDir = null)
        {
            if (tp == null)
            {
                return null;
            }

            // Parts without a stored identifier have no preset.
            var uid = tp.GetMeshData_String(MetaDataNameForUniqueIdentifier);
            if (string.IsNullOrEmpty(uid))
            {
                return null;
            }

            var hash = tp.GetMeshData_String(MetaDataNameForLibraryFileInfoHash);
            // Looks the identifier up in the refreshed library cache. With onlyIfHashMatches, the
            // library file must also have the same hash as recorded on the part.
            return GetAvailablePresets(overrideLibDir, overwriteLibDirUserDir).FirstOrDefault(p => (p.UniqueIdentifier == uid) && (!onlyIfHashMatches || ((p.LibraryFileInfo != null) && (p.LibraryFileInfo.Hash == hash))));
        }

        public static bool IsPresetUsedForToothPart(ToothPart prostheticToothToothPart)
        {
            // An empty but present identifier still counts as used, unlike
            // RestorePresetObjectFromToothPartMetaData, which needs a non-empty one.
            return prostheticToothToothPart != null && prostheticToothToothPart.GetMeshData_String(MetaDataNameForUniqueIdentifier) != null;
        }

        public static ProstheticToothPreset RestorePresetObjectFromToothPartMetaData(ToothPart tp)
        {
            if (tp == null)
            {
                return null;
            }

            // Identifier, file name and embedded content must all be present. The content is
            // decoded from base64 and deserialized in memory through LoadFromMemory, independent
            // of the installed library.
            if (string.IsNullOrEmpty(tp.GetMeshData_String(MetaDataNameForUniqueIdentifier))) 
            {
                return null; 
            }

            var filename = tp.GetMeshData_String(MetaDataNameForLibraryFileInfoFilename);
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            var content = tp.GetMeshData_String(MetaDataNameForLibraryFileInfoContent);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            return LoadFromMemory(new LibraryFileLoadedFromDisk(filename, Convert.FromBase64String(content), true));
        }

        public bool RestorePresetPosition(ToothPart tp)
        {
            // Returns false for any part it cannot place: null part, no jaw, a tooth missing from
            // the preset, or an alignment part without a matching alignment.
            if (tp == null)
            {
                return false;
            }

            if (tp.Jaw == null)
            {
                return false;
            }

            if (tp.PartType == ToothPartType.ProstheticTooth)
            {
                var tooth = tp.Tooth;
                if (tooth == null)
                {
                    return false;
                }

                var presetTooth = this[tooth.ToothNumber];
                if (presetTooth == null || !presetTooth.TransformationMatrixSpecified)
                {
                    return false;
                }

                // Check existence of a way to detect the local bow axes, this will expose problems with transformation matrices stored from old SceneView6D which did not support tooth transformations appropriately so far (before SceneView6D2.13.00:SVN25556) properly to user. Performance impact of this check is negligible.
                var originalBowTransform = (tp.GetMeshData_Matrix4("ToothModelBowMatrix") ?? Matrix4.Zero) * tp.MatrixToWorld;
                // A stored bow matrix that is neither zero (missing key) nor identity is first
                // undone with its inverse, so the tooth ends at the preset matrix and not on top
                // of its current placement; otherwise the preset matrix is applied directly.
                if (!originalBowTransform.isZero && !originalBowTransform.isIdentity)
                {
                    tp.MatrixToWorld *= originalBowTransform.Inverse() * presetTooth.TransformationMatrix.Value;
                }
                else
                {
                    tp.MatrixToWorld *= presetTooth.TransformationMatrix.Value;
                }

                // Records preset identity and the new placement as baseline; the part must belong
                // to a preset that came from a file.
                StoreToMetaData(tp);

                return true;
            }
            else if(ToothPartTypeCollection.ProstheticProductionBlankAlignmentParts.Contains(tp.PartType))
            {
                string prostheticProductionBlankAlignmentMetaKeyToUse = null;
                Matrix4? matrixToUse = null;
                Vec3 axisOcclusalToUse = ProductionBlankAlignment.AxisOcclusalDefault;

                // The part's jaw decides which alignment is used, and only an alignment with a
                // matrix qualifies.
                if (tp.IsUpper == true && ProductionBlankAlignmentUpperSpecified && ProductionBlankAlignmentUpper.MatrixSpecified)
                {
                    prostheticProductionBlankAlignmentMetaKeyToUse = MetaDataNameForProductionBlankAlignmentUpperMatrix;
                    matrixToUse = ProductionBlankAlignmentUpper.Matrix;
                    axisOcclusalToUse = ProductionBlankAlignmentUpper.AxisOcclusal;
                }
                else if (tp.IsLower == true && ProductionBlankAlignmentLowerSpecified && ProductionBlankAlignmentLower.MatrixSpecified)
                {
                    prostheticProductionBlankAlignmentMetaKeyToUse = MetaDataNameForProductionBlankAlignmentLowerMatrix;
                    matrixToUse = ProductionBlankAlignmentLower.Matrix;
                    axisOcclusalToUse = ProductionBlankAlignmentLower.AxisOcclusal;
                }

                if (!string.IsNullOrEmpty(prostheticProductionBlankAlignmentMetaKeyToUse) && matrixToUse.HasValue)
                {
                    // The same undo-then-apply rule as for teeth, using the jaw's alignment matrix
                    // key as the part's previous placement.
                    var originalTransform = (tp.GetMeshData_Matrix4(prostheticProductionBlankAlignmentMetaKeyToUse) ?? Matrix4.Zero) * tp.MatrixToWorld;
                    if (!originalTransform.isZero && !originalTransform.isIdentity)
                    {
                        tp.MatrixToWorld *= originalTransform.Inverse() * matrixToUse.Value;
                    }
                    else
                    {
                        tp.MatrixToWorld *= matrixToUse.Value;
                    }

                    StoreToMetaData(tp);
                    
                    
                    // The occlusal axis is carried through the alignment matrix as a direction and
                    // normalized, then stored as OcclusalDirection metadata.
                    tp.AxisOcclusal = matrixToUse.Value.MultDirMatrix(axisOcclusalToUse.GetNormalized()).GetNormalized(); 
                    tp.SetMeshData_Direction("OcclusalDirection", tp.AxisOcclusal, true, true); 

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Determines a value safe-guard value to ensure caliper probes never exceed tooth boundaries. Also relies on the preset data to be transformed to the current plan.
        /// </summary>
        /// <param name="transformationFromPresetToModelAnalysisIncludingScaling"></param>
        /// <param name="modelAnalysisStopLineLeft"></param>
        /// <param name="modelAnalysisStopLineRight"></param>
        /// <param name="placeSecondMolar"></param>
        /// <returns>How far is tooth surface (expected to lie before SL) overreaching the SL</returns>
        public double GetMaxBowWidthDifferenceFromModelAnalysis(Matrix4 transformationFromPresetToModelAnalysisIncludingScaling, Vec3 modelAnalysisStopLineLeft, Vec3 modelAnalysisStopLineRight, bool placeSecondMolar)
        {
            // Invalid transforms or stop lines, or a missing occlusal or raphe plane, give NaN.
            if (transformationFromPresetToModelAnalysisIncludingScaling.isNaN_Or_Infinity || transformationFromPresetToModelAnalysisIncludingScaling.isZero || modelAnalysisStopLineLeft.isNaN_Or_Infinity || modelAnalysisStopLineRight.isNaN_Or_Infinity || !OcclusalPlaneSpecified || !RapheMedianPlaneUpperJawSpecified)
            {
                return double.NaN;
            }

            // The distal corner is taken with or without the second molar and moved into model
            // analysis space by the given transform.
            Vec3 cornerLeft = transformationFromPresetToModelAnalysisIncludingScaling * (placeSecondMolar ? MostDistalPointLeft : MostDistalPointWithoutSecondMolarLeft);
            Vec3 cornerRight = transformationFromPresetToModelAnalysisIncludingScaling * (placeSecondMolar ? MostDistalPointRight : MostDistalPointWithoutSecondMolarRight);
            if (cornerLeft.isNaN_Or_Infinity || cornerRight.isNaN_Or_Infinity) // may be missing from preset
            {
                return double.NaN; 
            }

            
            var occlusalPlaneTransformed = OcclusalPlane.GetTransformed(transformationFromPresetToModelAnalysisIncludingScaling);
            var projectedStopLineLeft = occlusalPlaneTransformed.projectPoint(modelAnalysisStopLineLeft);
            var projectedStopLineRight = occlusalPlaneTransformed.projectPoint(modelAnalysisStopLineRight);
            var rapheMedianPlaneTransformed = RapheMedianPlaneUpperJaw.GetTransformed(transformationFromPresetToModelAnalysisIncludingScaling);
            

            // Per side, the corner's distance from the raphe plane minus the projected stop line's
            // distance. The side with the larger magnitude is returned with its sign. Example:
            // left 24 vs 22 gives +2, right 21 vs 22 gives -1, so +2 is returned.
            var deltaLeft = Math.Abs(rapheMedianPlaneTransformed.distanceTo(cornerLeft)) - Math.Abs(rapheMedianPlaneTransformed.distanceTo(projectedStopLineLeft));
            var deltaRight = Math.Abs(rapheMedianPlaneTransformed.distanceTo(cornerRight)) - Math.Abs(rapheMedianPlaneTransformed.distanceTo(projectedStopLineRight));
            if (Math.Abs(deltaLeft) > Math.Abs(deltaRight))
            {
                return deltaLeft;
            }
            else
            {
                return deltaRight;
            }
        }

        public double GetMaxBowWidthDifferenceFromModelAnalysisForSingleArch(Matrix4 transformationFromPresetToModelAnalysisIncludingScaling, Vec3 modelAnalysisMolarLeft, Vec3 modelAnalysisMolarRight, bool isUpper, bool placeSecondMolar)
        {
            // Same guards as the full-arch variant.
            if (transformationFromPresetToModelAnalysisIncludingScaling.isNaN_Or_Infinity || transformationFromPresetToModelAnalysisIncludingScaling.isZero || modelAnalysisMolarLeft.isNaN_Or_Infinity || modelAnalysisMolarRight.isNaN_Or_Infinity || !OcclusalPlaneSpecified || !RapheMedianPlaneUpperJawSpecified)
            {
                return double.NaN;
            }


            Vec3 cornerLeft = Vec3.NaN; // in case jaw is missing from preset use the opposing jaw for comparision for estimation
            Vec3 cornerRight = Vec3.NaN;
            // For an upper arch the lower molars serve as corners, and for a lower arch the upper
            // molars.
            if (isUpper)
            {
                cornerLeft = transformationFromPresetToModelAnalysisIncludingScaling * MolarPointLowerLeft;
                cornerRight = transformationFromPresetToModelAnalysisIncludingScaling * MolarPointLowerRight;
            }
            else
            {
                cornerLeft = transformationFromPresetToModelAnalysisIncludingScaling * MolarPointUpperLeft;
                cornerRight = transformationFromPresetToModelAnalysisIncludingScaling * MolarPointUpperRight;
            }
            
            if (cornerLeft.isNaN_Or_Infinity || cornerRight.isNaN_Or_Infinity) // may be missing from preset
            {
                return double.NaN; 
            }

            
            var occlusalPlaneTransformed = OcclusalPlane.GetTransformed(transformationFromPresetToModelAnalysisIncludingScaling);
            var target1 = occlusalPlaneTransformed.projectPoint(modelAnalysisMolarLeft);
            var target2 = occlusalPlaneTransformed.projectPoint(modelAnalysisMolarRight);
            var rapheMedianPlaneTransformed = RapheMedianPlaneUpperJaw.GetTransformed(transformationFromPresetToModelAnalysisIncludingScaling);
            

            // Same signed per-side comparison against the raphe plane as
            // GetMaxBowWidthDifferenceFromModelAnalysis, with the model analysis molars as
            // targets.
            var deltaLeft = Math.Abs(rapheMedianPlaneTransformed.distanceTo(cornerLeft)) - Math.Abs(rapheMedianPlaneTransformed.distanceTo(target1));
            var deltaRight = Math.Abs(rapheMedianPlaneTransformed.distanceTo(cornerRight)) - Math.Abs(rapheMedianPlaneTransformed.distanceTo(target2));
            if (Math.Abs(deltaLeft) > Math.Abs(deltaRight))
            {
                return deltaLeft;
            }
            else
            {
                return deltaRight;
            }
        }

        [SuppressMessage("ReSharper", "inconsistentNaming")]
        public Vec3 GetToothPositionUsingToothSet(int toothNumber)
        {
            // The preset tooth matrix maps the set's own tooth position into world space. It needs
            // a preset entry with a matrix, a set reference for the number, an installed
            // compatible set and that tooth in the set; otherwise NaN.
            if (TeethSpecified)
            {
                var tooth = Teeth.FirstOrDefault(t => t.Number == toothNumber);
                
                if (tooth != null && tooth.TransformationMatrixSpecified)
                {
                    var invSetRef = GetProstheticToothSetReferenceByToothNumber(toothNumber);
                    if (invSetRef != null)
                    {
                        var invSet = invSetRef.GetToothSetIfAvailable();
                        if (invSet != null)
                        {
                            var invSetTooth = invSet[toothNumber]; 
                            if (invSetTooth != null)
                            {
                                return tooth.TransformationMatrix.Value.Mult(invSetTooth.Position);
                            }
                        }
                    }
                }
            }

            return Vec3.NaN;
        }
        
        
        
        
        
        
        
        #endregion Common preset access functionality

        #region BowMeasurement
        
        /// <summary>
        /// Determine the distance between occclusal plane and labial surface limit at position.
        /// </summary>
        double BowDistanceToLabialLimit(Vec3 position, bool upper)
        {
            // Uses the jaw-specific labial center, with the same raphe then occlusal projection as
            // the BowDimension properties; NaN when any input is missing.
            var labialSurfaceLimitCenter = upper ? LabialSurfaceLimitCenterUpperJaw : LabialSurfaceLimitCenterLowerJaw;
            if (OcclusalPlane.isValid() && RapheMedianPlaneUpperJaw.isValid() && !position.isNaN && !labialSurfaceLimitCenter.isNaN)
            {
                return OcclusalPlane.projectPoint(RapheMedianPlaneUpperJaw.projectPoint(position)).distanceTo(labialSurfaceLimitCenter);
            }

            return double.NaN;
        }
        #endregion BowMeasurement

        #region Production Blank

        public static bool ShouldLoadProductionBlank(DenturePresetProductionBlankAlignmentMode mode)
        {
            // The automatic alignment modes work without the blank file; the locator modes need
            // it, and any other value also loads it.
            switch (mode)
            {
                case DenturePresetProductionBlankAlignmentMode.AutomaticOcclusalPlaneAlignmentOnIncisalEdges:
                case DenturePresetProductionBlankAlignmentMode.AutomaticAxisOcclusalAlignmentInDirectionOfIncisalEdges:
                case DenturePresetProductionBlankAlignmentMode.AutomaticAxisOcclusalAlignmentInDirectionOfLabialPlane:
                    return false;
                case DenturePresetProductionBlankAlignmentMode.ProsthesisMeshLocatorOnIncisalEdges:
                case DenturePresetProductionBlankAlignmentMode.ProsthesisPlatformSupportLocatorOnMedianMarginalRidge:
                case DenturePresetProductionBlankAlignmentMode.ProsthesisPlatformSupportLocatorOnIncisalEdges:
                    return true;
            }

            return true;
        }

        #endregion
    }
  }
