using DentalBaseDotNet;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using EvreNor.LibraryPartInfoNS;
using System.Collections.Generic;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// Declares all members on a <see cref="ILibraryEntryWithPartInfo"/>-implementing configuration that define an implant within a
/// library that can be used within a dental scene. Such a configuration has access to
/// a tooth, a keyword collection (for selection search), file names, and references to
/// external data (e.g. the 3D scan of the manufacturing-ready implant library entry, or
/// the preview icon).
///
/// Note, this interface as well as its more specific foundational component interface, <see cref="ILibraryEntryWithPartInfo"/>, are both implemented by folders
/// as well as implants.
///
/// For a more thorough explanation on what constitutes an "dynamic library", please see,
/// <see cref="ILibraryEntryWithPartInfo"/>.
/// </summary>
public interface ILibraryDataForDentalScene : ILibraryEntryWithPartInfo, ILibraryEntryWithSignature, IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk, ILibraryGeneralData, IReferenceCoordinateSystem, ICanCreateDummy, ICloneableDeep
{
    #region Members

    /// <summary>
    /// Gets or sets the tooth, transparently wrapping a backing store value from <see cref="EvreNor.Store.StoreManager.StoreObject.Toothes"/> and merging it with library configuration information.
    /// </summary>
    Tooth Tooth { get; set; }

    /// <summary>
    /// Gets the keywords.
    /// </summary>
    string[] Keywords { get; }

    /// <summary>
    /// Gets the implant library's display information. Display information is
    /// shown in welnodor DentalCAD or welnodor AdminCenter.
    /// </summary>
    string LibraryDisplayInformation { get; }
    /// <summary>
    /// Descriptors can be defined for all keywords in METAKEYWORDSETTINGS in the welnodor AdminCenter, allowing
    /// these to be reused in the Library.
    /// <br />
    /// Entries defined in the AdminCenter must use the following naming convention: "METAKEYWORDSETTINGS:[Keyword]"
    /// See MetaData
    /// </summary>
    KeywordAndDisplayInformation?[] KeywordAndDisplayInformations { get; }

    /// <summary>
    /// Display text for the selected configuration with keywords included. The property below gives
    /// the same text without keywords.
    /// </summary>
    string DisplayInformationDescriptorForSelected { get; }

    string DisplayInformationDescriptorForSelectedWithoutKeywords { get; }

    /// <summary>
    /// CAM descriptor for the selected configuration, kept separate from the display text.
    /// </summary>
    string CAMDescriptorForSelected { get; }

    string DRMName { get; }

    /// <summary>
    /// Software version constraint attached to this library entry.
    /// </summary>
    EvreNorSoftwareVersionConstraint SoftwareVersionConstraint { get; }

    /// <summary>
    /// Regulatory clearance and unavailability are separate strings, so check each one
    /// independently.
    /// </summary>
    string RegulatoryClearance { get; }
    string RegulatoryUnavailability { get; }

    /// <summary>
    /// Gets the preview icon's file location relative to the loaded xml configuration file.
    /// The icon should usually point to a full-junction 3D scan, which is showing a shaded
    /// meshes textured/colorized as the part represented by the library item. For instance,
    /// for a crown, the preview icon should be a full junction shaded and colorized mesh.
    /// The preview icon will be shown in the library section of the exoplan
    /// surgical guide.
    /// </summary>
    string PreviewIconFilename { get; }

    /// <summary>
    /// Supplier icon file, separate from PreviewIconFilename.
    /// </summary>
    string SupplierIconFilename { get; }

    /// <summary>
    /// Gets a value indicating whether this configuration can be always selected.
    /// </summary>
    bool UseAnyWay { get; }

    /// <summary>
    /// Gets a value indicating whether this library configuration was loaded through deserialization from a library xml file on disk.
    /// </summary>
    bool WasReloadedFromFile { get; }

    /// <summary>
    /// Provides the full path to the xml library flat file from which this configuration was loaded (<see cref="WasReloadedFromFile"/>).
    /// </summary>
    string LoadedFromFile { get; set; }

    #endregion Members

    #region Methods

    /// <summary>
    /// If <paramref name="withPath"/> is true, returns all <see cref="ToothPart.FileName"/> objects on all <see cref="ToothPart.MeshRefDotNet"/> objects within <see cref="Tooth.allParts"/>, in this configuration, else returns all <see cref="ToothPart.FileName"/>s provided by
    /// <see cref="GetToothPartsFilenameWithoutPathsLoadedFromThisConfig"/>.
    /// </summary>
    IEnumerable<string> GetToothPartFilesLoadedFromThisConfig(bool withPath);

    /// <summary>
    /// Throws an exception if this library configuration isn't loaded from an xml file within the current library configuration.
    /// </summary>
    void CheckLibraryIsInCurrentLibDir();

    /// <summary>
    /// Loads the required signature that needs to be present with the library configuration to make sure it can be
    /// be deserialized. 
    /// </summary>
    bool SignatureCheck();

    /// <summary>
    /// Performs a validation that needs to be passed by a library configuration that has been loaded from a cachae.
    /// </summary>
    bool CheckCacheIsValid(out ILibraryDataForDentalScene reloadedEntry, bool mayShowUnsignedWarning = true);

    /// <summary>
    /// Finds selections whose tooth parts use the given file name. A returned list may be empty
    /// when nothing matches.
    /// </summary>
    List<IConfigWithPartInfo> FindSelectionsUsingToothPartFilename(string filename);

    /// <summary>
    /// Most configurations can show warnings and errors when they are selected. These flags are initialized when a user selects an as-yet-untested configuration (as well as when a configuration is loaded initially). This method executes such tests.
    /// </summary>
    void ResetWarnings();

    /// <summary>
    /// Detaches this configuration from its tooth.
    /// </summary>
    void RemoveFromTooth();

    /// <summary>
    /// Part info used for the preview of this entry.
    /// </summary>
    PartInfo GetPreviewPartInfo();

    /// <summary>
    /// The dictionary is passed by ref, so the implementation may replace it, even when the caller
    /// passes null. Entries are keyed by part type, each holding a bool and a double.
    /// </summary>
    void BackupPartVisibility(Tooth tooth, ref Dictionary<ToothPartType, System.Tuple<bool, double>> partVisibilityBackup);

    #endregion Methods
}
