using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Services.UI;
using DentalConfig.Utils;
using EvreNor.ImplantPlanning;
using EvreNor.LibraryPartInfoNS;
using EvreNor.LibraryServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Color=System.Windows.Media.Color;

namespace EvreNor
{
    /// <summary>
    /// Binary-serializable configuration. The service fields are marked NonSerialized, so after
    /// deserialization they are null and their lazy getters supply the defaults again on first use.
    /// </summary>
    [Serializable]
    public class ImplantConfig : IConfigWithPartInfo
    {
        // to enable mocking for tests
        [NonSerialized]
        private ITiBaseLibraryPartGenerationService _tiBaseLibraryPartGenerationService;
        /// <summary>
        /// Returns the injected service or, if none was set, stores and returns
        /// TiBaseLibraryPartGenerationService.DefaultInstance on first read. Tests can assign a
        /// replacement before calling LoadImplantPart or GetFilenameOfTheMeshUsedFor.
        /// </summary>
        internal ITiBaseLibraryPartGenerationService TiBaseLibraryPartGenerationService {
            get => _tiBaseLibraryPartGenerationService ?? (_tiBaseLibraryPartGenerationService = EvreNor.LibraryServices.TiBaseLibraryPartGenerationService.DefaultInstance);
            set => _tiBaseLibraryPartGenerationService = value;
        }
        [NonSerialized]
        private ITranslationProvider _translationProvider;
        /// <summary>
        /// Falls back to ConfigBase.Translation the first time it is read with no injected
        /// provider. Every user-facing text in the load path goes through this provider.
        /// </summary>
        internal ITranslationProvider TranslationProvider {
            get => _translationProvider ?? (_translationProvider = ConfigBase.Translation);
            set => _translationProvider = value;
        }
        [NonSerialized]
        private IUIMessagingService _uIMessagingService;
        internal IUIMessagingService UIMessagingService {
            // Creates a UIWindowsMessagingService per instance on first use unless one was
            // injected. All message boxes and notifications raised while loading parts use it, so
            // a test double set here silences them.
            get => _uIMessagingService ?? (_uIMessagingService = new UIWindowsMessagingService());
            set => _uIMessagingService = value;
        }

        /// <summary>
        /// Maps each ToothPartType to the get-only string property that carries
        /// ToothPartTypeAttribute. SelectedFileNameForToothpartType reads this map to turn a part
        /// type into a mesh filename, so a part type without a tagged property has no file.
        /// </summary>
        private static readonly Dictionary<ToothPartType, PropertyInfo> _toothPartTypeProperties;
        /// <summary>
        /// Maps an ImplantLibraryType to the part type whose mesh is that library's default
        /// preview. Only properties tagged IsPreviewMesh with the default flag set are entered.
        /// </summary>
        private static readonly Dictionary<ImplantLibraryType, ToothPartType> _previewMeshToothPartTypes;
        /// <summary>
        /// Static hook that returns the certificate needed to open ".drmsdfa" meshes. While it is
        /// null, every such file is reported as a locked library and fails to load.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public static FindMeshCertificateDelegate FindMeshCertificateHandler;

        static ImplantConfig()
        {
            // Runs once per process. Only properties without a setter are considered, which is why
            // every Selected*Filename property is get-only.
            var allProps = typeof(ImplantConfig).GetProperties();
            _previewMeshToothPartTypes = new Dictionary<ImplantLibraryType, ToothPartType>();
            _toothPartTypeProperties = new Dictionary<ToothPartType, PropertyInfo>();
            foreach (var prop in allProps)
                if (!prop.CanWrite)
                {
                    // Both attributes are read before the ToothPartTypeAttribute check, but the
                    // preview attribute is only used when the property also maps a part type.
                    var previewAttr = prop.GetCustomAttribute<IsPreviewMeshAttribute>();
                    var toothPartTypeAttr = prop.GetCustomAttribute<ToothPartTypeAttribute>();
                    if (toothPartTypeAttr != null)
                    {
                        // Dictionary.Add throws on a duplicate key, so two properties tagged with
                        // the same ToothPartType would make the type initializer fail. Every later
                        // use of ImplantConfig would then throw TypeInitializationException.
                        _toothPartTypeProperties.Add(toothPartTypeAttr.ToothPartType, prop);
                        // For example, SelectedSupportFilename is tagged AbutmentSupport and is
                        // the default preview for PostAndCore, so PostAndCore maps to
                        // AbutmentSupport. SelectedPremillAbutmentColliderFilename is tagged with
                        // the non-default flag, so it does not clash with
                        // SelectedInterfaceFilename, which is the CADProsthetic default.
                        if (previewAttr != null && previewAttr.IsDefaultPreviewMesh)
                            _previewMeshToothPartTypes.Add(previewAttr.LibraryType, toothPartTypeAttr.ToothPartType);
                    }
                }
        }

        /// <summary>
        /// Copies the selection, the signature and warning state, and the per-file measurement
        /// dictionaries into a new config. The dictionaries are reference types, so the clone and
        /// the original share the same instances and measurements recorded through one are seen by
        /// both.
        /// </summary>
        public ImplantConfig Clone()
        {
            // The injected services are not copied, so the clone falls back to the default
            // services on first use.
            var ret = new ImplantConfig();
            ret._warningDisplayed = _warningDisplayed;
            ret._warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties = _warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties;
            ret.IsSigned = IsSigned;
            ret._ImplantLengthForFile = _ImplantLengthForFile;
            ret._ImplantLengthFromReferenceForFile = _ImplantLengthFromReferenceForFile;
            ret._ImplantDiameterForFile = _ImplantDiameterForFile;
            ret.SelectedType = SelectedType;
            ret.SelectedSubtype = SelectedSubtype;
            // Assigns the backing field directly rather than the SelectedLibraryEntry setter, so
            // the warning flags copied around it are not reset by ResetWarnings.
            ret._selectedLibraryEntry = _selectedLibraryEntry;
            ret._warningDisplayed_doNotUseUnsigned = _warningDisplayed_doNotUseUnsigned;
            ret._WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart = _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart;
            // Replays the use-anyway decision. The clone shares the same library entry object, so
            // this only changes the entry when it is not already marked.
            if (UseAnyWay)
                ret.MarkAsUseAnyWay();
            return ret;
        }

        /// <summary>
        /// Set by LoadImplantPart after the modal unsigned-library dialog has been shown. While it
        /// is true, LoadImplantPart skips the whole signature-warning block, and the short-circuit
        /// in AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties
        /// applies.
        /// </summary>
        private bool _warningDisplayed;
        [System.Xml.Serialization.XmlIgnore]
        public bool WarningDisplayed { get => _warningDisplayed; }

        /// <summary>
        /// Read from the selected library entry, not from this config, so marking one config
        /// affects every config that references the same entry. It is false when no entry is
        /// selected.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool UseAnyWay { get => SelectedLibraryEntry?.UseAnyWay ?? false; }

        /// <summary>
        /// Records the user's acceptance on the shared library entry unless this config has already
        /// recorded a refusal. Requires a selected library entry, because the else branch
        /// dereferences it.
        /// </summary>
        internal void MarkAsUseAnyWay()
        {
            // deliberately ignore requests to never ask again for unsigned packages as configuration/configurations should be tracked independently
            if (_warningDisplayed_doNotUseUnsigned.GetValueOrDefault(false))
            {
                // The refusal is kept. The assertion fires only when Viewer.CustomerID is 0, and
                // in every case the entry is left unmarked.
                if (Viewer.CustomerID == 0)
                    Trace.Assert(false, $"Dear developer, you have somehow just ignored a user input to not use the unsigned {CAMDescriptorForSelected}");
            }
            else
                SelectedLibraryEntry.MarkAsUseAnyWay();
        }

        /// <summary>
        /// Tri-state refusal flag. LoadImplantPart sets it to true when the dialog result is
        /// anything other than 1 and to false on acceptance, ResetWarnings sets it to false, and
        /// DoNotUseUnsigned reads null as false.
        /// </summary>
        private System.Nullable<bool> _warningDisplayed_doNotUseUnsigned;
        [System.Xml.Serialization.XmlIgnore]
        public bool DoNotUseUnsigned { get => _warningDisplayed_doNotUseUnsigned.GetValueOrDefault(false); }

        /// <summary>
        /// Set to true by LoadImplantPart when a regulatory clearance check fails and set back to
        /// null by ResetWarnings. The public getter reads null as false.
        /// </summary>
        private System.Nullable<bool> _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart;
        [System.Xml.Serialization.XmlIgnore]
        public bool WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart { get => _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart.GetValueOrDefault(false); }

        /// <summary>
        /// Read with a default of true, so only an explicit false makes the ask method refuse.
        /// ResetWarnings puts it back to null, and it is NonSerialized, so it is null again after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private System.Nullable<bool> _warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties;

        /// <summary>
        /// Runs the signature and clearance checks for a set of parts without loading meshes. It
        /// returns false when the user refused or a refusal is already stored, true when a warning
        /// was already shown earlier (without asking again), and null when every part went through
        /// the checks with no refusal. Callers such as
        /// LoadPartsByPassConfiguationFilesAndApplyPositionAxisRotation abort only on false, so
        /// both true and null let loading continue.
        /// </summary>
        public System.Nullable<bool> AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties(ToothPartTypeCollection partsToLoadFromLibrary, bool forceAskAgain=false)
        {
            // Forcing clears every stored decision and sets IsSigned back to true, so the loop
            // below can show the dialog again.
            if (forceAskAgain)
                ResetWarnings();
            else
            {
                // A stored refusal wins without any file checks. IsSigned is cleared so that code
                // reading it sees the same outcome.
                if (DoNotUseUnsigned)
                {
                    IsSigned = false;
                    return false;
                }

                // An explicit false short-circuits. IsSigned is only cleared when a warning was
                // already displayed.
                if (_warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties.GetValueOrDefault(true) == false)
                {
                    // IsSigned only changes here when a warning was already shown for this
                    // selection.
                    if (_warningDisplayed)
                        IsSigned = false;
                    return false;
                }
                else if (_warningDisplayed)
                { // apparently we do not want to spam the user on every successive call to this method, which could have been abused e.g. in the library or anywhere somehow (slugginess, endless loop, whatever)
                  // Warning:DoNotUseUnsigned is not notified here and cannot be used as a check and cannot be back-popagate either because it is set to null when checking a second time, it is ALWAYS an update-issue whenever using a DoNotUseUnsigned, always need to ALSO check IsSigned until it has been recalculated again. why do we need this at all: AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties and IsSigned can be true/false completely independent.
                    IsSigned = false;
                    return true;
                }
            }

            // A null collection falls back to the shared ImplantPartsToLoadFromLibrary set.
            foreach(var tpt in partsToLoadFromLibrary ?? ToothPartTypeCollection.ImplantPartsToLoadFromLibrary)
            {
                // apparently a god object designed for configuration, will keep state just in case (which is currently derived from combinations of booleans making internal state dependent from outside usage)
                LoadImplantPart(null, tpt, null, doNotLoadMeshJustCheckSignaturesAndUnimplementedProperties: true);

                // The loop stops at the first part that produced a refusal. A failed regulatory
                // clearance only sets its own flag and returns null from LoadImplantPart, so the
                // loop continues with the next part in that case.
                if (DoNotUseUnsigned)
                    return false;
                else if (_warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties.GetValueOrDefault(true) == false)
                    return false;
            }

            // Null means every part was checked and none refused. It is not a statement that all
            // parts are signed, so callers must read IsSigned for that.
            return null;
        }

        /// <summary>
        /// Public field that starts at true. Failed checks in LoadImplantPart and the ask method
        /// clear it, ResetWarnings sets it back to true, and it is passed to the regulatory
        /// clearance check, so an unsigned library cannot pass clearance.
        /// </summary>
        public bool IsSigned = true;

        /// <summary>
        /// Full load with no override matrix, so the part stays in the normalized library
        /// coordinate system.
        /// </summary>
        public ToothPart LoadImplantPart(Scene v, ToothPartType t)
        {
            return LoadImplantPart(v, t, null, false);
        }

        /// <summary>
        /// Loads one library part in a fixed order: selection guards, cache check, filename and
        /// hash lookup, the unsigned dialog, regulatory clearance, and then, unless only checking,
        /// mesh creation, geometry fixes and the coordinate transform. In check-only mode a null
        /// Scene is allowed and the method returns default even on success, so the caller must read
        /// DoNotUseUnsigned, IsSigned and the warning flags. Every refusal returns null. Exceptions
        /// raised after the mesh is created are caught and shown in a message box.
        /// </summary>
        public ToothPart LoadImplantPart(Scene v, ToothPartType t, Matrix4? overrideConfigurationFiles_AndLoadMeshesWithThisMatrix, bool doNotLoadMeshJustCheckSignaturesAndUnimplementedProperties = false)
        {
            if (SelectedLibraryEntry == null)
            {
                return null;
            }

            // A real load needs a scene to add the part to. Only the check-only mode may pass
            // null.
            if (v == null && doNotLoadMeshJustCheckSignaturesAndUnimplementedProperties==false)
            {
                return null;
            }

            // When this application setting is on, the entry is marked as accepted before the
            // refusal check below. MarkAsUseAnyWay still keeps an earlier refusal.
            if (Config.ApplicationSettings.AlwaysMarkImplantLibraryAsUseAnyWay)
            {
                MarkAsUseAnyWay();
            }

            // A stored refusal blocks the load before any file is touched.
            if (DoNotUseUnsigned)
            {
                IsSigned = false;
                return null;
            }

            // May throw FileUtils.CacheInvalidException, possibly carrying a reloaded config.
            // Nothing here catches it, so it reaches the caller before any mesh or file is used.
            CheckCacheIsValid();

            // The occlusal axis is read once here and used later for the premill cut plane and for
            // rotating AxisOcclusal under an override matrix.
            var axisO = SelectedLibraryEntry.AxisOcclusal;
            var axisAsym = SelectedAxisAsymmetric;

            // The filename is relative to the library entry directory. For supports built by the
            // dynamic screw-channel generator, it is the generator's source file, so the hash
            // check below covers that source.
            var fn = GetFilenameOfTheMeshUsedFor(t);

            // Orientation only matters for the two support part types. The entry value can be
            // replaced by a nonzero subtype value (the type level is not consulted), and a
            // negative result later inverts the mesh.
            int orientationType = 0;
            if (new ToothPartTypeCollection(ToothPartType.AbutmentSupport, ToothPartType.StockAbutmentSupport).Contains(t))
            {
                orientationType = SelectedLibraryEntry.SupportOrientation;
                if (SelectedSubtype != null && SelectedSubtype.SupportOrientation != 0)
                {
                    orientationType = SelectedSubtype.SupportOrientation;
                }
            }

            // A part type that is not configured for this selection yields no part and no message.
            if (fn == null || fn=="")
            {
                return null;
            }

            // The expected hash is looked up by the relative name before the name is combined with
            // the entry directory.
            var expectedCHash = SelectedLibraryEntry.GetFileSignature(fn);
            fn = Path.Combine(SelectedLibraryEntry.FullDirectoryName, fn);

            // A missing file returns null without a message or any change to IsSigned.
            if (File.Exists(fn)==false)
            {
                return null;
            }

            // An optional part-info file sits next to the mesh under the same name plus
            // LibraryPartInfo.FileExtension.
            var partInfoFilename = fn + LibraryPartInfo.FileExtension;
            LibraryPartInfo partInfo = null;
            if (File.Exists(partInfoFilename))
            {
                // The file is loaded against this config, and the resulting part info is attached
                // to the mesh at the end of a successful load.
                partInfo = LibraryPartInfo.LoadFromFile(partInfoFilename, this);
            }

            // Missing part info counts as valid. Present part info must have had a valid signature
            // on load and must not be recalled.
            var valid2 = partInfo == null || partInfo.HadValidSignatureOnLoadAndIsNotRecalled;

            // Any one of four failures (no expected hash, unsigned entry, hash mismatch, or
            // invalid part info) opens the warning path, but only while no dialog has been shown
            // for this selection. Once _warningDisplayed is true, the whole block is skipped and
            // IsSigned is left as it is.
            if ((expectedCHash == null
             || (ImplantLibrary.IsSigned(SelectedLibraryEntry, false) == false)
             || (ImplantHelper.GetResultFromFile(fn) != expectedCHash)
             || valid2 == false)
             && _warningDisplayed == false
            )
            {
                // the cable could be wrong (pulled by software updates) but the config can still be good
                IsSigned = false;

                // Diagnostic output of the failing file and its expected hash, only when the
                // application setting is enabled.
                if (Config.ApplicationSettings.ImplantLibraryConsoleWrite)
                    Console.WriteLine($"FILE: {fn} - {expectedCHash}");

                // The option list for the dialog is built in a fixed order. Result 1 is later
                // treated as acceptance, matching the position of the UseAnyway item.
                var options = new List<MultiMessageBoxItemData>();
                options.Add(new MultiMessageBoxItemData(
                        TranslationProvider["UnsignedLibraryWarningNew.DoNotUse.Title"],
                        TranslationProvider["UnsignedLibraryWarningNew.DoNotUse.Description"],
                        (System.Windows.Media.ImageSource)ConfigBase.Icon["Ok.Icon"])
                    );
                // The isAccepted argument is the inverse of ImplantLibraryAllowUncertified. The
                // same setting also decides below whether the are-you-sure text is appended.
                options.Add(new MultiMessageBoxItemData(
                        TranslationProvider["UnsignedLibraryWarningNew.UseAnyway.Title"],
                        TranslationProvider["UnsignedLibraryWarningNew.UseAnyway.Description"],
                        (System.Windows.Media.ImageSource)ConfigBase.Icon["IgnoreAndContinue.Icon"],
                        isAccepted: !Config.ApplicationSettings.ImplantLibraryAllowUncertified
                    )
                );

                // Starts at -1 so that a branch which did not set a result would count as a
                // refusal. Each branch below assigns it.
                int result = -1;

                string title = "UNOFFICIAL EXTENSION OF LIBRARY";
                string desc = $"\n\nType: {SelectedLibraryEntry.DisplayInformation}\n\nWARNING - UNOFFICIAL EXTENSION OF LIBRARY";

                // In notification-only mode, a non-blocking notice is shown and the load counts as
                // accepted (result 1) without asking.
                if (ImplantLibrary.OnlyShowNotificationForUnsignedLibraries.GetValueOrDefault(false))
                {
                    UIMessagingService.SolverenNotificationShow(
                        title,
                        content: TranslationProvider.StringFormat("UnsignedLibraryWarningNew", desc),
                        image: PromptImage.Warning,
                        clickToDismiss: true
                    );
                    // The accept code is set after the notice is shown.
                    result = 1;
                }
                else if (UseAnyWay == false)
                {
                    // The modal dialog only appears if the shared entry is not already marked
                    // use-anyway. Otherwise the else branch accepts silently.
                    result = MultiMessageBox.Show(title,
                        TranslationProvider.StringFormat("UnsignedLibraryWarningNew", desc
                            + (Config.ApplicationSettings.ImplantLibraryAllowUncertified ? $"\n\n" + TranslationProvider["UnsignedLibraryWarningNew.AreYouSure"] : "") ),
                        owner: null,
                        options);
                }
                else
                    result = 1;

                // Only the modal path records that a warning was shown. In notification mode the
                // flag stays false, so each later load of a failing file shows the notice again.
                _warningDisplayed = ImplantLibrary.OnlyShowNotificationForUnsignedLibraries.GetValueOrDefault(false) == false;
                // Any result other than 1 counts as refusal, for example a dismissed dialog that
                // returns -1 or 0.
                _warningDisplayed_doNotUseUnsigned = result != 1;
                // Acceptance is pushed to the shared library entry through MarkAsUseAnyWay, so
                // later loads from other configs on that entry skip the dialog.
                if (_warningDisplayed_doNotUseUnsigned == false)
                    MarkAsUseAnyWay(); // remember/mark the decision to accept the risk, and do not judging whether somebody decides to accept from "I know what Im doing" to "Carelessly using unsigned libraries."

                // A refusal aborts this part. The stored refusal also makes every later call
                // return at the DoNotUseUnsigned guard.
                if (result != 1)
                {
                    return null;
                }
            }
            else if (Config.ApplicationSettings.ImplantLibraryConsoleWrite)
            {
                Console.WriteLine($"FILE-OK: {fn} - {expectedCHash}");
            }

            // Regulatory clearance is checked only for AbutmentSupport, with overall or premill
            // limits, and for the two implant-planning part types while ImplantPlanningMode is on.
            // Every other part type skips the check.
            var useOverallLimitsForRegulatoryMarket = t == ToothPartType.AbutmentSupport;
            var useFixationOrImplantLimitsForRegulatoryMarket = (t == ToothPartType.ImplantForImplantPlanning || t == ToothPartType.ImplantForImplantPlanningPreview) && Config.ApplicationSettings.ImplantPlanningMode;
            if (useFixationOrImplantLimitsForRegulatoryMarket || useOverallLimitsForRegulatoryMarket)
            {
                // Support parts pass true and planning implants pass false, so the value is never
                // null by the time it reaches the clearance lookup.
                bool? usePremillLimits = null;
                if (useOverallLimitsForRegulatoryMarket)
                    usePremillLimits = true;
                else if(useFixationOrImplantLimitsForRegulatoryMarket)
                    usePremillLimits = false;
                // Asks the clearance helper which market clearances the running software requires
                // for this kind of part.
                var reguReqRequired = ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(usePremillLimits);
                // Compares the required clearances with the cascaded clearance and unavailability
                // strings of the selection. IsSigned is passed too, so the failed lists and the
                // unsigned state drive which message follows.
                if (ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(reguReqRequired, SelectedRegulatoryClearance, SelectedRegulatoryUnavailability, IsSigned, out var failedMissing, out var failedUnavailable, out bool allUnavailable) == false)
                {
                    if (Config.ApplicationSettings.ImplantLibraryConsoleWrite)
                        Console.WriteLine($"FILE-RegulatoryClearance-Error:{fn} - {expectedCHash}");

                    // For unsigned data, the message says that clearance needs a valid signature
                    // and does not list markets.
                    if (IsSigned == false)
                    {
                        UIMessagingService.ShowMessageBox(
                            TranslationProvider.StringFormat(
                                "ImplantLibraryRegulatoryClearanceRequiresValidSignature.Message",
                                reguReqRequired, SelectedLibraryEntry.DisplayInformation
                            ),
                            TranslationProvider["ImplantLibraryRegulatoryClearanceRequiresValidSignature.Title"],
                            messageBoxButton: PromptOption.OK,
                            messageBoxImage: PromptImage.Error
                        );
                    }
                    else
                    {
                        // Missing clearances take precedence over unavailable ones. When both
                        // lists are empty, the reason stays null and the format receives null.
                        string missingReasons = null;
                        if (failedMissing.Any())
                            missingReasons = TranslationProvider.StringFormat("ImplantLibraryRegulatoryClearanceRequireFailedMissing", string.Join(", ", failedMissing));
                        else if (failedUnavailable.Any())
                            missingReasons = TranslationProvider.StringFormat("ImplantLibraryRegulatoryClearanceRequireFailedUnavailable", string.Join(", ", failedUnavailable));
                        UIMessagingService.ShowMessageBox(
                            TranslationProvider.StringFormat(
                                "ImplantLibraryRegulatoryClearanceRequireFailed.Message",
                                missingReasons, SelectedLibraryEntry.DisplayInformation
                            ),
                            TranslationProvider["ImplantLibraryRegulatoryClearanceRequiresValidSignature.Title"],
                            messageBoxButton: PromptOption.OK,
                            messageBoxImage: PromptImage.Error
                        );
                    }
                    // Clearance failure is recorded and returns null even in check-only mode,
                    // because this happens before the check-only return.
                    _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart = true;
                    return null;
                }
            }

            // In check-only mode the method ends here, with default for a ToothPart (null), after
            // every check has passed.
            if (doNotLoadMeshJustCheckSignaturesAndUnimplementedProperties==true)
                return default;

            ToothPart tooth = null;
            try
            {
                // A false result means the part could not be created. The certificate path has
                // already shown its own message, so no further message is shown here.
                if(TryAddToothPartToScene(v,t,fn,out tooth) == false)
                {
                    return null;
                }

                // An empty mesh is disposed and the variable cleared first, so the catch block
                // does not dispose it twice. The exception then reaches the shared error report.
                if (tooth.TriangleCount == 0)
                {
                    tooth.Dispose();
                    tooth = null;
                    throw new Exception("Invalid Implant Mesh (no triangles)");
                }

                // Negative support orientation, from the entry or a nonzero subtype override,
                // flips the triangle winding.
                if (orientationType < 0)
                {
                    tooth.InvertMeshOrientation();
                }

                // The file hash is stored on the part now, from the path in fn. For generated
                // supports, that is the path of the generator's source file.
                tooth.HashFromFileOnLoad_StoreNow(fn);

                // Interface parts of a selection without an interface are trimmed to the usable
                // premill height. A premill height that is NaN or not positive, or a usable limit
                // that is NaN, skips the trim.
                if (t == ToothPartType.AbutmentInterface)
                {
                    if (SelectedIsWithInterface == false)
                    {
                        if (!double.IsNaN(SelectedPremillHeight) && SelectedPremillHeight > 0.0
                            && !double.IsNaN(SelectedPremillUsableHeightLimitFromTop))
                        {
                            // The optional application offset is added only to the value stored on
                            // the mesh. For example, a limit of 2.0 and an offset of 0.5 store
                            // 2.5, while the cut plane below still uses 2.0.
                            var usableHeightLimitFromAxisO = SelectedPremillUsableHeightLimitFromTop;
                            if (!double.IsNaN(Config.ApplicationSettings.PremillAbutmentsUsableHeightLimitFromTopAdditionalCADOffset))
                            {
                                usableHeightLimitFromAxisO += Config.ApplicationSettings.PremillAbutmentsUsableHeightLimitFromTopAdditionalCADOffset;
                            }
                            // Totals of 0.001 or less skip both the stored value and the cut.
                            if (usableHeightLimitFromAxisO > 0.001)
                            {
                                // top heights from bottom by instantiation and axis. data is transported to legacy admin as separated optional parameters (HeightFromTop,AxisO/Orientation (redundant?))
                                tooth.SetMeshData_Double("ImplantAbutmentInterfaceCutByPremillHeightFromTop", usableHeightLimitFromAxisO);

                                // The cut plane starts at the face of the mesh bounding box, taken
                                // in the occlusal and premill asymmetric frame, that is
                                // perpendicular to the occlusal axis. It is then moved against the
                                // axis by the usable limit.
                                var bboxXY = tooth.GetBoundingBoxO_XY(axisO, SelectedPremillAxisAsymmetric);
                                var cutPlane = bboxXY.GetPlane(axisO).GetTranslated(-axisO * SelectedPremillUsableHeightLimitFromTop);
                                // coord system and distances to mesh bbox already okay
                                tooth.SetMeshData_Point("ImplantAbutmentInterfaceCutByPremillHeightFromTopPoint", cutPlane.Point);

                                // The faces are labelled before the cut. The cut and the hole
                                // filling use the same label, so the trimmed region and its cap
                                // carry the pre-CAM cut-off label.
                                tooth.SetFeatureLabels(0, FeatureLabel.ImplantAbutmentInterfacePremillSpecificPreCAMCutOff);
                                MeshFactoryDotNet.CutMeshByPlane(tooth, cutPlane, true, FeatureLabel.ImplantAbutmentInterfacePremillSpecificPreCAMCutOff);
                                tooth.CloseHoles(
                                        FeatureLabel.ImplantAbutmentInterfacePremillSpecificPreCAMCutOff
                                        , featureLabelFilter: 0
                                        , closeHoleType: CloseHoleType.MaxHoleSize
                                        , filledHoleFeatureLabel: FeatureLabel.ImplantAbutmentInterfacePremillSpecificPreCAMCutOff
                                );
                            }
                        }
                    }
                }

                // A premill collider must be a single open surface: one or two border loops and no
                // holes. Anything else is rejected so that it cannot reach later collision use.
                if (t == ToothPartType.AbutmentPremillCollider)
                {
                    // Only the border count and the hole count from this topology query are used.
                    MeshFactoryDotNet.Get_OpenEdges_BoundaryPoints_And_EulerCharateristic(tooth, out _, out _, out var numberOfBorders, out var numberOfHoles, out _);

                    // The triangle count was already checked above, so this zero test repeats that
                    // guard.
                    if (tooth.TriangleCount == 0 || (numberOfBorders != 2 && numberOfBorders != 1) || numberOfHoles > 0)
                    {
                        throw new Exception("Invalid AbutmentPremillCollider in library:" + fn);
                    }
                }

                // Support parts carry the selection flags and the file hash as mesh data, so that
                // code reading the exported part later sees them without access to this config.
                if (t == ToothPartType.AbutmentSupport)
                {
                    tooth.SetMeshData_Int("ImplantLibraryEntryWithInterface", SelectedIsWithInterface ? 1 : 0);
                    // Stored as 1 when the selection names a premill collider file and 0
                    // otherwise.
                    tooth.SetMeshData_Int("ImplantLibraryEntryWithPremillAbutment",
                        string.IsNullOrEmpty(SelectedPremillAbutmentColliderFilename) ? 0 : 1);
                    tooth.SetMeshData_String("ImplantLibraryEntryAllowDirectMillingWithoutInterfaceInCAMKeywords",
                        SelectedOEMAllowDirectMillingWithoutInterfaceInCAMKeywords);
                    tooth.SetMeshData_String("ImplantGeometryFileHashSHA", tooth.HashFromFileOnLoad);
                }
                // The world matrix before any normalization is stored.
                // UpdateImplantPerFileProperties, CalculateReferencePointForImplant and
                // CalculateReferencePointForAbutmentLimits read it back.
                tooth.SetMeshData_Matrix4("ImplantMatrixOnFileLoad", tooth.MatrixToWorld);

                // The screw channel axis, when one is configured at any level, is stored together
                // with the part.
                if (SelectedAxisScrewChannel.HasValue)
                {
                    tooth.SetMeshData_Direction("ImplantSelectedAxisScrewChannelOnLoad", SelectedAxisScrewChannel.Value, true);
                }

                // An override matrix counts only if it is present, finite and not all zero. A NaN
                // or zero matrix is treated like no override.
                var loadedFromLibraryStandardWithoutAdditionalTransformation = !overrideConfigurationFiles_AndLoadMeshesWithThisMatrix.HasValue || overrideConfigurationFiles_AndLoadMeshesWithThisMatrix.Value.isNaN_Or_Infinity || overrideConfigurationFiles_AndLoadMeshesWithThisMatrix.Value.isZero;
                // With an override, the library transform is applied and then undone
                // (onlyTemporary), so the override is applied to the raw file coordinates.
                TransformToNormalizedLibraryCoordinateSystem(tooth, t, !loadedFromLibraryStandardWithoutAdditionalTransformation);
                if (!loadedFromLibraryStandardWithoutAdditionalTransformation)
                {
                    var updatedMatrix = overrideConfigurationFiles_AndLoadMeshesWithThisMatrix.Value;
                    // The override is accepted only if the determinant of its 3x3 part lies
                    // between 0.991 and 1.01, which excludes mirroring and noticeable scaling. A
                    // pure rotation (det 1.0) passes, a mirror (det -1) fails, and a uniform scale
                    // of 1.05 gives about 1.158 and fails with "Invalid Implant Matrix".
                    var det = updatedMatrix.Det3;
                    if (det > 0.991 && det < 1.01)
                    {
                        // The override is multiplied after the current world matrix and then baked
                        // into the vertices.
                        tooth.MatrixToWorld = tooth.MatrixToWorld * updatedMatrix;
                        tooth.ApplyTransformationToMesh();
                        // The part's occlusal axis is rotated by the same override and normalized,
                        // so it stays aligned with the moved mesh.
                        tooth.AxisOcclusal = updatedMatrix.MultDirMatrix(axisO).GetNormalized();
                    }
                    else
                        throw new Exception("Invalid Implant Matrix");
                }

                // Measurements are taken after all transforms, using the stored file-load matrix
                // to map back to library space.
                UpdateImplantPerFileProperties(tooth, t);

                // Part info is attached only when a side file existed.
                if (partInfo != null)
                {
                    tooth.LibraryPartInfo = partInfo;
                }

                // The render material comes from the color settings for this part type.
                tooth.RenderMaterial = Config.ColorParams.GetRenderMaterial(t);

                return tooth;
            }
            catch (Exception e)
            {
                // Any failure after creation, including generator errors rethrown from
                // TryAddToothPartToScene, disposes the partial part and reports the part type,
                // file and exception text. The method then returns null.
                tooth?.Dispose();
                UIMessagingService.ShowMessageBox($"LoadImplantPart failed for type: {t} file: {fn} err: {e}");
            }
            return null;
        }
        /// <summary>
        /// Uses the same condition as TryAddToothPartToScene, so the hashed file and the generation
        /// path always refer to the same mesh. The two conditions must change together.
        /// </summary>
        private string GetFilenameOfTheMeshUsedFor(ToothPartType toothPartType)
        {
            if (toothPartType == ToothPartType.AbutmentSupport && Config.ApplicationSettings.ImplantLibraryAllowDynamicScrewChannelHoleCutOutInTiBaseSupports
                && TiBaseLibraryPartGenerationService.RepresentsTiBaseWithDynamicScrewChannelAngulation(this))
            {
                // For a support with dynamic screw channel angulation, the support mesh is
                // generated from this source file, so its name is what gets checked and loaded.
                return TiBaseLibraryPartGenerationService.GetGenerationSourceFilename(this);
            }
            else
            {
                // All other parts use the plain attribute-mapped filename property.
                return SelectedFileNameForToothpartType(toothPartType);
            }
        }
        /// <summary>
        /// Creates the part in one of three ways: generated from a source part for dynamic
        /// screw-channel supports, decrypted for ".drmsdfa" files, or read directly for all other
        /// files.
        /// </summary>
        private bool TryAddToothPartToScene(Scene scene, ToothPartType toothPartType, string fullFileName, out ToothPart toothPart)
        {
            if (toothPartType == ToothPartType.AbutmentSupport && Config.ApplicationSettings.ImplantLibraryAllowDynamicScrewChannelHoleCutOutInTiBaseSupports
                && TiBaseLibraryPartGenerationService.RepresentsTiBaseWithDynamicScrewChannelAngulation(this))
            {
                // The generator supplies the part type it builds from. That part is loaded with
                // the full checks through a recursive LoadImplantPart.
                var generationSourceTpt = TiBaseLibraryPartGenerationService.GetGenerationSourceToothPartType();
                // Matrix4.Identity counts as an override (finite, nonzero, determinant 1), so the
                // source part is first normalized into the library frame and then returned to raw
                // file coordinates.
                var generationSourceToothPart = LoadImplantPart(scene, generationSourceTpt, Matrix4.Identity, false);
                // Generation parameters are read from this config before generation starts.
                var generationData = TiBaseLibraryPartGenerationService.ExtractGenerationData(this);
                try
                {
                    // Builds the support with the screw channel hole in its default direction from
                    // the source mesh.
                    toothPart = TiBaseLibraryPartGenerationService.GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection(generationSourceToothPart, false, generationData);
                }
                catch (RetValDotNetException)
                {
                    // On generator failure the source part is disposed before rethrowing.
                    // LoadImplantPart's catch then reports the error.
                    generationSourceToothPart.Dispose();
                    throw;
                }
                // The source part is only an input. It is disposed once the generated part exists,
                // and the generated part becomes the result.
                generationSourceToothPart.Dispose();
                return true;
            }
            else
            {
                // The extension is lower-cased, so ".DRMSDFA" is routed to the certificate loader
                // as well.
                var fileExtension = System.IO.Path.GetExtension(fullFileName).ToLowerInvariant();
                // Certificate-protected meshes need a certificate from FindMeshCertificateHandler.
                if (fileExtension == ".drmsdfa")
                {
                    return TryAddToothPartWithCertificateToScene(scene, toothPartType, fullFileName, out toothPart);
                }
                else
                {
                    // Any other extension is loaded directly by the ToothPart constructor, which
                    // adds it to the given scene.
                    toothPart = new ToothPart(toothPartType, scene, fullFileName);
                    return true;
                }
            }
        }
        /// <summary>
        /// Decrypts a protected mesh. It returns false after showing a "library locked" message
        /// when no certificate is available or loading fails, and returns true with IsAddedToViewer
        /// set on success.
        /// </summary>
        private bool TryAddToothPartWithCertificateToScene(Scene scene, ToothPartType toothPartType, string fullFileName, out ToothPart toothPart)
        {
            toothPart = null;
            // A missing DRMName throws. LoadImplantPart's catch then shows the exception and
            // returns null.
            if (string.IsNullOrEmpty(SelectedLibraryEntry.DRMName))
            {
                throw new Exception("DRMName is not defined in configuration");
            }
            string drmCertificate = null;
            // With no handler registered, the certificate stays null and the library is reported
            // as locked.
            if (FindMeshCertificateHandler != null)
            {
                drmCertificate = FindMeshCertificateHandler(SelectedLibraryEntry.DRMName, fullFileName);
            }
            // A null or empty certificate means the library is locked for this file.
            if (string.IsNullOrEmpty(drmCertificate))
            {
                string msg = $"{TranslationProvider["ErrorLibraryIsLocked"]} : {DisplayInformationDescriptorForSelected}\n {fullFileName}";
                UIMessagingService.ShowMessageBox(msg);
                return false;
            }
            // The part is created empty and filled by the certificate loader.
            toothPart = new ToothPart(toothPartType, scene);
            try
            {
                // The file is read as binary STL with the certificate. The boolean arguments are
                // passed through to ToothPart unchanged.
                var retVal = toothPart.LoadMeshFromFileWithCert(fullFileName, true, false, MeshFileFormat.STLBinary, drmCertificate); 

                // A load that returns OK but yields no vertices is turned into an invalid-argument
                // error, so an empty decrypt counts as a failure.
                if(retVal==RetVal.OK && toothPart.VertexCount == 0)
                {
                    retVal = RetVal.e_InvalidArgumentValue;
                }

                // Turning the error code into an exception sends every failure through the same
                // catch, message and dispose.
                if (retVal != RetVal.OK)
                {
                    throw new Exception(retVal.ToString());
                }
            }
            catch (Exception e)
            {
                string msg = $"{TranslationProvider["ErrorLibraryIsLocked"]}: {DisplayInformationDescriptorForSelected}\n {fullFileName}" +
                    $"\nException: {e}";
                UIMessagingService.ShowMessageBox(msg);
                toothPart.Dispose();
                return false;
            }
            // Only a successfully filled part is flagged as added to the viewer.
            toothPart.IsAddedToViewer = true;
            return true;
        }

        [XmlIgnore]
        public ToothPartType? PreviewToothPartType
        {
            get
            {
                if (SelectedLibraryEntry == null)
                    return null;
                // Looks up the default preview part type for the selected entry's library type in
                // the static map. It returns null if there is no entry or no mapping, and the
                // assertion fires only when Viewer.CustomerID is 0.
                if (!_previewMeshToothPartTypes.TryGetValue(SelectedLibraryEntry.LibraryType, out var ret))
                {
                    if (Viewer.CustomerID == 0)
                        Trace.Assert(false, $"No property for a default preview mesh could be found in {nameof(ImplantConfig)} for this {SelectedLibraryEntry.LibraryType}");
                    return null;
                }
                return ret;
            }
        }

        public PartInfo GetPreviewPartInfo()
        {
            // Resolves the preview file through the preview part type and returns the translated
            // info of the first part listed in the entry's part info for that file. Each missing
            // step returns null.
            if (PreviewToothPartType is { } tpt)
            {
                var fn = this.SelectedFileNameForToothpartType(tpt);
                var partInfo = SelectedLibraryEntry?.GetLibraryPartInfoForFileName(fn);
                if (partInfo == null)
                    return null;
                var partInfoList = partInfo.Parts;
                if (partInfoList == null)
                    return null;
                return partInfoList.FirstOrDefault()?.GetTranslatedPartInfo();
            }
            return null;
        }

        /// <summary>
        /// Records the diameter, length and length-from-reference of an implant-like part, keyed by
        /// its mesh filename. Only Implant, ImplantForImplantPlanning and Fixation parts are
        /// measured, and every other part type does nothing. A stored value is replaced only when
        /// it is not positive (0, negative or NaN), so the first positive measurement of a file is
        /// kept.
        /// </summary>
        public void UpdateImplantPerFileProperties(ViewerObject vo, ToothPartType tpt)
        {
            switch (tpt)
            {
                case ToothPartType.Implant:
                case ToothPartType.ImplantForImplantPlanning:
                case ToothPartType.Fixation:
                    // The dictionaries are created here if they are null, so measuring works even
                    // when the field initializers did not run.
                    if (_ImplantDiameterForFile == null)
                    {
                        _ImplantDiameterForFile = new Dictionary<string, double>();
                    }
                    if (_ImplantLengthForFile == null)
                    {
                        _ImplantLengthForFile = new Dictionary<string, double>();
                    }
                    if (_ImplantLengthFromReferenceForFile == null)
                    {
                        _ImplantLengthFromReferenceForFile = new Dictionary<string, double>();
                    }
                    // Measurements are keyed by the relative filename from the selection, not by
                    // the part itself.
                    string filename = this.SelectedFileNameForToothpartType(tpt);
                    if (string.IsNullOrWhiteSpace(filename))
                        break;
                    // The library axes are taken from the current selection, so the part and the
                    // selection must belong together.
                    Vec3 axisO = SelectedLibraryEntry.AxisOcclusal;
                    Vec3 axisAsym = SelectedAxisAsymmetric;

                    // The file-load matrix combined with the current world matrix maps library
                    // coordinates to the part's current position. Identity is used if the matrix
                    // was never stored.
                    var transfrom = vo.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity;
                    transfrom = transfrom * vo.MatrixToWorld;

                    // The occlusal and asymmetric axes are mapped into world space and normalized
                    // to orient the bounding box.
                    Vec3 axisOScaled = transfrom.MultDirMatrix(axisO);
                    Vec3 axisO2 = axisOScaled.GetNormalized();
                    axisOScaled = transfrom.MultDirMatrix(axisAsym);
                    Vec3 axisAsym2 = axisOScaled.GetNormalized();

                    // An empty box means there is no geometry. The whole measurement is then
                    // skipped, including the mesh-center and visualization updates.
                    var bbox = vo.GetBoundingBoxO_XY(axisO2, axisAsym2);
                    if (!bbox.IsEmpty)
                    {
                        OBox3 bbox2 = OBox3.EmptyBox;
                        // The box is mapped back into library coordinates so that diameters are
                        // measured from the occlusal axis.
                        var localBBox = bbox.GetTransformed(transfrom.Inverse());
                        axisOScaled = axisO * localBBox.Center.Dot(axisO);
                        // If the box center is off the occlusal axis, an empty box is grown to
                        // include the center's projection on the axis and then the whole local
                        // box. Radial extents are then measured from the axis and not from the box
                        // center.
                        if (!localBBox.Center.isAlmostEqual_SinglePrecision(axisO * localBBox.Center.Dot(axisO)))
                        {
                            bbox2.ExtendBy(axisO * localBBox.Center.Dot(axisO), false);
                            bbox2.ExtendBy(localBBox, true);
                        }
                        else
                        {
                            bbox2 = localBBox;
                        }
                        // The diameter is twice the longer half-axis across the occlusal axis. For
                        // half-axes of 1.8 and 1.9 it is 3.8.
                        var xAxis = bbox2.GetAxis(axisAsym);
                        var yAxis = bbox2.GetAxis(axisAsym.Cross(axisO));
                        axisOScaled = xAxis.Length > yAxis.Length ? xAxis : yAxis;
                        var width = axisOScaled.Length * 2;

                        // The first positive width is kept. A stored NaN or 0 is replaced.
                        if (!_ImplantDiameterForFile.TryGetValue(filename, out var dia))
                        {
                            _ImplantDiameterForFile.Add(filename, width);
                        }
                        else if (!(dia > 0))
                        {
                            _ImplantDiameterForFile[filename] = width;
                        }

                        // The length is twice the third half-axis of the world-space box, stored
                        // with the same keep-first-positive rule.
                        if (!_ImplantLengthForFile.TryGetValue(filename, out dia))
                        {
                            _ImplantLengthForFile.Add(filename, bbox.GetAxis(2).GetLength() * 2);
                        }
                        else if (!(dia > 0))
                        {
                            _ImplantLengthForFile[filename] = bbox.GetAxis(2).GetLength() * 2;
                        }

                        // The length from the reference is the full occlusal extent plus the
                        // signed distance from the box face plane to the reference height point. A
                        // half extent of 5 and a distance of 1.5 give 11.5. A NaN reference height
                        // gives NaN, which is replaced again on the next measurement.
                        var distanceFromZero = localBBox.GetPlane(axisO).GetDistance(axisO * SelectedReferenceHeightOffset);
                        axisOScaled = localBBox.GetAxis(axisO);
                        var implantLengthFromReferencePoint = (axisOScaled.GetLength() * 2) + distanceFromZero;

                        if (!_ImplantLengthFromReferenceForFile.TryGetValue(filename, out dia))
                        {
                            _ImplantLengthFromReferenceForFile.Add(this.SelectedFileNameForToothpartType(tpt), implantLengthFromReferencePoint);
                        }
                        else if (!(dia > 0))
                        {
                            _ImplantLengthFromReferenceForFile[this.SelectedFileNameForToothpartType(tpt)] = implantLengthFromReferencePoint;
                        }

                        // The mesh center is the transformed origin projected onto the plane
                        // through the box center that is perpendicular to the occlusal axis.
                        Vec3 meshCenter = new CPlane(axisO2, bbox.Center).projectPoint(transfrom * Vec3.Zero);
                        vo.SetMeshData_Point("ImplantMeshCenter", meshCenter);

                        // With a bone height offset, a linear function along the occlusal axis is
                        // written into the texture coordinates. It is shifted by the offset plus
                        // row 3 of the transform projected on the axis.
                        if (SelectedBoneHeightOffset.HasValue)
                        {
                            MeshFactoryDotNet.EvaluateLinearFunctionalToTextureCoord(vo, axisO2, (float)-(SelectedBoneHeightOffset.Value + transfrom.GetRow3(3).Dot(axisO2)));
                        }

                        // Planning implants and anchor pins redraw after their measurements
                        // change. Other viewer objects get no refresh here.
                        if (vo is PlanningImplant)
                        {
                            (vo as PlanningImplant).UpdateVisualization();
                        }
                        else if (vo is AnchorPin)
                        {
                            (vo as AnchorPin).UpdateVisualization();
                        }
                    }
                    break;
            }
        }

        //ImplantLibrary machineshop aligns the implant coordinate system of a config 
        //underneath its scanabutment configured for STL axis for the most part.
        //However some libraries have to be adjusted (mostly but not only happening with older versions of libraries)
        //(don't know if this is an IP or legacy problem, but this code hardcodes rotations of that style
        //- except for transformations defined by tags in the library)
        private void TransformToNormalizedLibraryCoordinateSystem(ViewerObject vo, ToothPartType t, bool onlyTemporary)
        {
            // Moves a freshly loaded part into the normalized library frame. The registration
            // click center goes to the origin, the asymmetric axis becomes the first axis and the
            // occlusal axis the last. Parts above a secondary connection are additionally placed
            // through that connection, and the resulting matrices are stored as mesh data.
            Vec3 axisO = SelectedLibraryEntry.AxisOcclusal;
            Vec3 axisAsym = SelectedAxisAsymmetric;

            // A zero or non-finite occlusal axis falls back to +Z, so the frame below is always
            // defined.
            if (axisO.isNaN_Or_Infinity || axisO.isZeroVector)
            {
                axisO = Vec3.AxisZ;
            }
            // The asymmetric axis is flattened into the plane perpendicular to the occlusal axis.
            // For example, (1,0,1) with the occlusal axis along Z becomes (1,0,0).
            axisAsym = (new CPlane(axisO, 0)).projectVector(axisAsym);

            // If flattening leaves nothing (the asymmetric axis was parallel to the occlusal axis)
            // or NaN, the plane's own first basis vector is used instead.
            if (axisAsym.isNaN_Or_Infinity || axisAsym.isZeroVector)
            {
                axisAsym = (new CPlane(axisO, 0)).BasisVector1;
            }
            else
            {
                axisAsym = (new CPlane(axisO, 0)).projectVector(axisAsym).GetNormalized();
            }

            // The translation comes first, so the click center becomes the origin before the
            // rotation is applied.
            Matrix4 transform = Matrix4.Translation(-SelectedRegistrationClickCenter);
            transform *= Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisAsym, axisO);
            // Multiplied after the current world matrix and baked into the vertices, so later
            // steps start from library coordinates.
            vo.MatrixToWorld *= transform;
            vo.ApplyTransformationToMesh();

            // The operators group as matrix && ((stock abutment file && part above stock abutment)
            // || (planning implant file && part above angulated implant)). A secondary connection
            // matrix alone is not enough.
            bool loadAbutmentPartAsISOPreSelectedLibraryAnalog = SelectedMatrixToSecondaryConnection != null &&
                 (!string.IsNullOrWhiteSpace(SelectedStockAbutmentFileName) && ToothPartTypeCollection.ImplantPartLoadedAboveStockAbutment.Contains(t) ||
                    !string.IsNullOrWhiteSpace(SelectedImplantForImplantPlanningFilename) && ToothPartTypeCollection.ImplantPartLoadedAboveAngulatedImplant.Contains(t));
            Matrix4 matrix = Matrix4.Identity;
            if(loadAbutmentPartAsISOPreSelectedLibraryAnalog)
            {
                // Leaves the library frame, undoes the secondary connection, applies the reference
                // coordinate system and re-enters the library frame, so the part sits on the
                // secondary connection.
                matrix = Matrix4.TransformationToCoordinateSystem(Vec3.Zero, axisAsym, axisO);
                matrix = matrix * SelectedMatrixToSecondaryConnection.Value.Inverse();
                matrix = matrix * SelectedMatrixToReferenceCoordinateSystem;
                matrix *= Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisAsym, axisO);
                vo.MatrixToWorld *= matrix;
                vo.ApplyTransformationToMesh();
            }
            // ImplantMatrixLibrary always records the library-placed state, including the
            // secondary placement when it applies.
            vo.SetMeshData_Matrix4("ImplantMatrixLibrary", vo.MatrixToWorld);
            // The secondary placement is then undone again and that state is stored as
            // ImplantMatrixSecondary, so both placements remain on the mesh.
            if(loadAbutmentPartAsISOPreSelectedLibraryAnalog)
            {
                vo.MatrixToWorld = vo.MatrixToWorld * matrix.Inverse();
                vo.ApplyTransformationToMesh();
                vo.SetMeshData_Matrix4("ImplantMatrixSecondary", vo.MatrixToWorld);
            }

            //for calculating purposes (especially for abutment angles) only, the library transformation is undone.
            if (onlyTemporary)
            {
                // Undoes the step 1 transform again. Only the stored ImplantMatrixLibrary and the
                // sanitized placement remain.
                vo.MatrixToWorld *= transform.Inverse();
                vo.ApplyTransformationToMesh();
            }
        }

        public ToothPart LoadImplantPartFromCompatibleImplantConfig(Scene v, ToothPartType t, ImplantConfig compatibleImplantConfigToLoadThePartFrom, ToothPart existingImplantPartToAlignTheNewPartTo)
        {
            // The other config loads the part with the Identity override, so the library transform
            // is temporary and the part stays in its own raw file coordinates.
            var newToothPart_standardLoad = compatibleImplantConfigToLoadThePartFrom.LoadImplantPart(v, t, Matrix4.Identity);
            if (newToothPart_standardLoad == null)
                return null;

            // Chains the conversion into this config's frame and the existing part's file-load
            // matrix. The existing part must carry ImplantMatrixOnFileLoad, because .Value on an
            // empty Nullable throws InvalidOperationException.
            newToothPart_standardLoad.MatrixToWorld = newToothPart_standardLoad.MatrixToWorld * compatibleImplantConfigToLoadThePartFrom.GetMeshTransformationMatrixToCompatibleConfig(this) * existingImplantPartToAlignTheNewPartTo.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").Value;
            // The combined matrix is baked into vertices and axes before the world matrix is
            // replaced.
            newToothPart_standardLoad.ApplyTransformationToMeshAndToothPartAxes();
            // The new part then takes the existing part's current placement, so both move
            // together.
            newToothPart_standardLoad.MatrixToWorld = existingImplantPartToAlignTheNewPartTo.MatrixToWorld;
            return newToothPart_standardLoad;
        }

        /// <summary>
        /// The getter returns the most specific selected level. The setter assigns by runtime type
        /// only and neither clears the other levels nor checks parents, so use SetSelectedRecursive
        /// for a consistent selection.
        /// </summary>
        public IImplantLibraryEntry SelectedSubTypeOrTypeOrLibraryEntry
        {
            get
            {
                if (SelectedSubtype != null)
                    return SelectedSubtype;
                if (SelectedType != null)
                    return SelectedType;
                if (SelectedLibraryEntry != null)
                    return SelectedLibraryEntry;
                return null;
            }
            set
            {
                // Only this branch passes through the SelectedLibraryEntry setter, so only
                // assigning a library entry resets the warning state. A null value matches no
                // branch and changes nothing.
                if (value is ImplantLibraryEntry)
                {
                    SelectedLibraryEntry = value as ImplantLibraryEntry;
                }
                if (value is ImplantTypeConfig)
                {
                    SelectedType = value as ImplantTypeConfig;
                }
                if (value is ImplantSubtypeConfig)
                {
                    SelectedSubtype = value as ImplantSubtypeConfig;
                }
            }
        }

        public void SetSelectedRecursive(IImplantLibraryEntry ile)
        {
            // Selecting a level fills its ancestors from the Parent links and clears the levels
            // below it.
            if (ile is ImplantLibraryEntry)
            {
                SelectedLibraryEntry = ile as ImplantLibraryEntry;
                SelectedType = null;
                SelectedSubtype = null;
            }
            else if (ile is ImplantTypeConfig)
            {
                SelectedType = ile as ImplantTypeConfig;
                SelectedLibraryEntry = ile.Parent as ImplantLibraryEntry;
                SelectedSubtype = null;
            }
            else if (ile is ImplantSubtypeConfig)
            {
                // For a subtype, both ancestors come from Parent links. A subtype whose Parent is
                // not an ImplantTypeConfig leaves SelectedType null and throws at the next line.
                SelectedSubtype = ile as ImplantSubtypeConfig;
                SelectedType = ile.Parent as ImplantTypeConfig;
                SelectedLibraryEntry = SelectedType.Parent as ImplantLibraryEntry;
            }
        }

        /// <summary>
        /// Each filename and geometry property below uses the same cascade: subtype, then type,
        /// then library entry, where null or a false Specified flag means "not set here". This one
        /// falls back further to the application default when the entry has no value either.
        /// </summary>
        public string SelectedGeometryType
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.GeometryType != null)
                    return SelectedSubtype.GeometryType;
                if (SelectedType != null && SelectedType.GeometryType != null)
                    return SelectedType.GeometryType;
                if (SelectedLibraryEntry.GeometryType == null)
                    return Config.ApplicationSettings.DefaultImplantGeometryType;
                return SelectedLibraryEntry.GeometryType;
            }
        }

        /// <summary>
        /// With no level specifying it, the rotation lock defaults to true.
        /// </summary>
        public bool SelectedIsWithRotationLock
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.IsWithRotationLock.HasValue)
                    return SelectedSubtype.IsWithRotationLock.Value;
                if (SelectedType != null && SelectedType.IsWithRotationLock.HasValue)
                    return SelectedType.IsWithRotationLock.Value;
                return SelectedLibraryEntry.IsWithRotationLock == null ? true : SelectedLibraryEntry.IsWithRotationLock.Value;
            }
        }
        /// <summary>
        /// With no level specifying it, the interface flag defaults to false.
        /// SelectedContainsPremill and the premill cut in LoadImplantPart depend on this default.
        /// </summary>
        public bool SelectedIsWithInterface
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.IsWithInterface.HasValue)
                    return SelectedSubtype.IsWithInterface.Value;
                if (SelectedType != null && SelectedType.IsWithInterface.HasValue)
                    return SelectedType.IsWithInterface.Value;
                return SelectedLibraryEntry.IsWithInterface == null ? false : SelectedLibraryEntry.IsWithInterface.Value;
            }
        }
        /// <summary>
        /// Nullable cascade: HasValue at subtype or type wins. The entry value is returned as it
        /// is, possibly null.
        /// </summary>
        public double? SelectedAxisScrewChannelMaxUserAngle
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AxisScrewChannelMaxUserAngle.HasValue)
                    return SelectedSubtype.AxisScrewChannelMaxUserAngle;
                if (SelectedType != null && SelectedType.AxisScrewChannelMaxUserAngle.HasValue)
                    return SelectedType.AxisScrewChannelMaxUserAngle;
                return SelectedLibraryEntry.AxisScrewChannelMaxUserAngle;
            }
        }

        public double? SelectedAxisScrewChannelMinUserAngle
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AxisScrewChannelMinUserAngle.HasValue)
                    return SelectedSubtype.AxisScrewChannelMinUserAngle;
                if (SelectedType != null && SelectedType.AxisScrewChannelMinUserAngle.HasValue)
                    return SelectedType.AxisScrewChannelMinUserAngle;
                return SelectedLibraryEntry.AxisScrewChannelMinUserAngle;
            }
        }

        /// <summary>
        /// Uses the XML Specified flags instead of null checks, so an explicitly specified value at
        /// a lower level wins even if it is null.
        /// </summary>
        public int? SelectedAngulatedScrewChannelType
        {
            get
            {
                if (SelectedSubtype != null&& SelectedSubtype.AngulatedScrewChannelTypeSpecified)
                    return SelectedSubtype.AngulatedScrewChannelType;

                if (SelectedType != null&& SelectedType.AngulatedScrewChannelTypeSpecified)
                    return SelectedType.AngulatedScrewChannelType;

                return SelectedLibraryEntry.AngulatedScrewChannelType;
            }
        }

        public double? SelectedAngulatedScrewChannelBendPointHeight
        {
            get
            {
                if (SelectedSubtype != null&& SelectedSubtype.AngulatedScrewChannelBendPointHeightSpecified)
                    return SelectedSubtype.AngulatedScrewChannelBendPointHeight;

                if (SelectedType != null&& SelectedType.AngulatedScrewChannelBendPointHeightSpecified)
                    return SelectedType.AngulatedScrewChannelBendPointHeight;

                return SelectedLibraryEntry.AngulatedScrewChannelBendPointHeight;
            }
        }

        /// <summary>
        /// Tagged for AbutmentSupportWithoutScrewChannelHole, so this get-only property enters the
        /// static part-type map and can be loaded as a part.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.AbutmentSupportWithoutScrewChannelHole)]
        public string SelectedClosedSupportFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ClosedSupportFilenameSpecified)
                    return SelectedSubtype.ClosedSupportFilename;
                if (SelectedType != null && SelectedType.ClosedSupportFilenameSpecified)
                    return SelectedType.ClosedSupportFilename;
                return SelectedLibraryEntry.ClosedSupportFilename;
            }
        }

        public double? SelectedAngulatedScrewChannelBendPointRadialPosition
        {
            get
            {
                if (SelectedSubtype != null&& SelectedSubtype.AngulatedScrewChannelBendPointRadialPositionSpecified)
                    return SelectedSubtype.AngulatedScrewChannelBendPointRadialPosition;

                if (SelectedType != null&& SelectedType.AngulatedScrewChannelBendPointRadialPositionSpecified)
                    return SelectedType.AngulatedScrewChannelBendPointRadialPosition;

                return SelectedLibraryEntry.AngulatedScrewChannelBendPointRadialPosition;
            }
        }

        public double? SelectedAngulatedScrewChannelDiameter
        {
            get
            {
                if (SelectedSubtype != null&& SelectedSubtype.AngulatedScrewChannelDiameterSpecified)
                    return SelectedSubtype.AngulatedScrewChannelDiameter;

                if (SelectedType != null&& SelectedType.AngulatedScrewChannelDiameterSpecified)
                    return SelectedType.AngulatedScrewChannelDiameter;

                return SelectedLibraryEntry.AngulatedScrewChannelDiameter;
            }
        }

        /// <summary>
        /// A subtype or type axis that is NaN counts as not set. The entry value is returned
        /// unchecked and may be null or NaN.
        /// </summary>
        public Vec3? SelectedAxisScrewChannel
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AxisScrewChannel != null && !SelectedSubtype.AxisScrewChannel.Value.isNaN)
                {
                    return SelectedSubtype.AxisScrewChannel;
                }

                if (SelectedType != null && SelectedType.AxisScrewChannel != null && !SelectedType.AxisScrewChannel.Value.isNaN)
                {
                    return SelectedType.AxisScrewChannel;
                }
                return SelectedLibraryEntry.AxisScrewChannel;
            }
        }

        /// <summary>
        /// Falls back to the occlusal axis when no screw channel axis is configured, and always
        /// normalizes.
        /// </summary>
        public Vec3 SelectedAxisScrewChannelOrDefault { get => (SelectedAxisScrewChannel ?? SelectedAxisOcclusal).GetNormalized(); }

        /// <summary>
        /// True only when a selection exists and it has a closed support file, a channel diameter,
        /// a bend point height and a finite, non-zero screw channel axis. The checks short-circuit
        /// in order.
        /// </summary>
        public bool HasEnoughDataToComputeScrewChannelForTiBases
        {
            get
            {
                return SelectedSubTypeOrTypeOrLibraryEntry != null
                    && SelectedClosedSupportFilename != null
                        && SelectedAngulatedScrewChannelDiameter != null
                            && SelectedAngulatedScrewChannelBendPointHeight != null
                                && SelectedAxisScrewChannel != null
                                    && false == SelectedAxisScrewChannel.Value.isAlmostZero()
                                        && false == SelectedAxisScrewChannel.Value.isNaN_Or_Infinity;
            }
        }

        /// <summary>
        /// Computes the projection origin for drilling the screw channel into a TiBase support. The
        /// start is the point at the bend height on the occlusal axis. A radial position moves it
        /// by r times (axisO·sinθ + radialDir·(1−cosθ)), where θ is the angle between the screw
        /// channel and occlusal axes. For θ = π/6 and r = 2 that is 1.0 along the axis and about
        /// 0.268 radially. The bend point height must be set, or .Value throws.
        /// </summary>
        public Vec3 ComputeProjectionOriginForDrillingTiBaseSupportMesh()
        {
            var axisO = SelectedAxisOcclusal.GetNormalized();
            var axisForScrewChannel = SelectedAxisScrewChannelOrDefault;
            var bendPointHeight = SelectedAngulatedScrewChannelBendPointHeight.Value;
            var radialPosition = SelectedAngulatedScrewChannelBendPointRadialPosition;

            var projectionOrigin = axisO * bendPointHeight;
            if (radialPosition != null)
            {
                var innerAngle = axisForScrewChannel.CalculateInnerAngle(axisO);
                // The radial direction is the screw channel axis with its occlusal component
                // removed. It is undefined when the two axes are parallel, but then 1−cos θ is 0
                // and sin θ is 0.
                var radialDir = axisForScrewChannel.ProjectThisVectorOnPlaneWithGivenNormal(axisO).GetNormalized();
                projectionOrigin += (axisO * Math.Sin(innerAngle) + radialDir * (1.0 - Math.Cos(innerAngle))) * radialPosition.Value;
            }

            return projectionOrigin;
        }

        /// <summary>
        /// NaN marks an unset axis at subtype and type level. The entry value is used as the last
        /// resort.
        /// </summary>
        public Vec3 SelectedAxisAsymmetric
        {
            get
            {
                if (SelectedSubtype != null && !SelectedSubtype.AxisAsymmetric.isNaN)
                    return SelectedSubtype.AxisAsymmetric;
                if (SelectedType != null && !SelectedType.AxisAsymmetric.isNaN)
                    return SelectedType.AxisAsymmetric;
                return SelectedLibraryEntry.AxisAsymmetric;
            }
        }

        /// <summary>
        /// Maps the asymmetric axis through the inverse of the reference coordinate matrix, i.e.
        /// from library space into the reference frame.
        /// </summary>
        public Vec3 SelectedAxisAsymmetricInReferenceCoordinateSystem
        {
            get
            {
                var toReference = SelectedMatrixToReferenceCoordinateSystem;
                toReference = toReference.Inverse();
                return toReference.MultDirMatrix(SelectedAxisAsymmetric);
            }
        }

        /// <summary>
        /// The offset is in degrees and is converted to radians for the rotation about the occlusal
        /// axis. For example, 90 gives π/2. An unset offset is NaN and makes the result NaN.
        /// </summary>
        public Vec3 SelectedRotationMarkerDirectionInSTLCoordinateSystem
        {
            get
            {
                return Matrix4.Rotation(SelectedAxisOcclusal, SelectedRotationMarkerToReferenceOffset / 180.0 * Math.PI).MultDirMatrix(SelectedAxisAsymmetricInReferenceCoordinateSystem);
            }
        }

        /// <summary>
        /// Rotates the asymmetric axis about the occlusal axis by the reference rotation offset in
        /// degrees, with the same NaN result when it is unset.
        /// </summary>
        public Vec3 SelectedAxisImplantOrientation
        {
            get
            {
                return Matrix4.Rotation(SelectedAxisOcclusal, SelectedReferenceRotationOffset / 180.0 * Math.PI).MultDirMatrix(SelectedAxisAsymmetric);
            }
        }

        /// <summary>
        /// Requires a secondary connection matrix at some level, because .Value throws when none is
        /// configured.
        /// </summary>
        public Vec3 SelectedSecondaryConnectionAxisImplantOrientation
        {
            get
            {
                return SelectedMatrixToSecondaryConnection.Value.MultDirMatrix(SelectedAxisImplantOrientation);
            }
        }

        public Vec3 SelectedSecondaryConnectionAxisOcclusal
        {
            get
            {
                return SelectedMatrixToSecondaryConnection.Value.MultDirMatrix(SelectedAxisOcclusal);
            }
        }

        /// <summary>
        /// The occlusal axis comes only from the library entry. Types and subtypes cannot override
        /// it.
        /// </summary>
        public Vec3 SelectedAxisOcclusal
        {
            get
            {
                return SelectedLibraryEntry.AxisOcclusal;
            }
        }

        /// <summary>
        /// The registration click center is the point that
        /// TransformToNormalizedLibraryCoordinateSystem moves to the origin. NaN marks it unset at
        /// the lower levels.
        /// </summary>
        public Vec3 SelectedRegistrationClickCenter
        {
            get
            {
                if (SelectedSubtype != null && !SelectedSubtype.RegistrationClickCenter.isNaN)
                {
                    return SelectedSubtype.RegistrationClickCenter;
                }
                if (SelectedType != null && !SelectedType.RegistrationClickCenter.isNaN)
                {
                    return SelectedType.RegistrationClickCenter;
                }
                return SelectedLibraryEntry.RegistrationClickCenter;
            }
        }

        /// <summary>
        /// The clearance and unavailability strings feed the regulatory check in LoadImplantPart.
        /// </summary>
        public string SelectedRegulatoryClearance
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RegulatoryClearanceSpecified)
                    return SelectedSubtype.RegulatoryClearance;
                if (SelectedType != null && SelectedType.RegulatoryClearanceSpecified)
                    return SelectedType.RegulatoryClearance;
                return SelectedLibraryEntry.RegulatoryClearance;
            }
        }
        public string SelectedRegulatoryUnavailability
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RegulatoryUnavailabilitySpecified)
                    return SelectedSubtype.RegulatoryUnavailability;
                if (SelectedType != null && SelectedType.RegulatoryUnavailabilitySpecified)
                    return SelectedType.RegulatoryUnavailability;
                return SelectedLibraryEntry.RegulatoryUnavailability;
            }
        }

        public double SelectedMinHeight
        {
            get
            {
                if (SelectedSubtype != null && !Double.IsNaN(SelectedSubtype.MinHeight))
                    return SelectedSubtype.MinHeight;
                if (SelectedType != null && !Double.IsNaN(SelectedType.MinHeight))
                    return SelectedType.MinHeight;
                return SelectedLibraryEntry.MinHeight;
            }
        }

        public double SelectedMinSupportRadiusOffset
        {
            get
            {
                if (SelectedSubtype != null && !Double.IsNaN(SelectedSubtype.MinSupportRadiusOffset))
                    return SelectedSubtype.MinSupportRadiusOffset;
                if (SelectedType != null && !Double.IsNaN(SelectedType.MinSupportRadiusOffset))
                    return SelectedType.MinSupportRadiusOffset;
                return SelectedLibraryEntry.MinSupportRadiusOffset;
            }
        }

        /// <summary>
        /// Every filename property tagged with ToothPartTypeAttribute must stay get-only, or the
        /// static constructor skips it and loading that part type yields no file.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.Implant)]
        public string SelectedImplantFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantFilename != null)
                    return SelectedSubtype.ImplantFilename;
                if (SelectedType != null && SelectedType.ImplantFilename != null)
                    return SelectedType.ImplantFilename;
                return SelectedLibraryEntry.ImplantFilename;
            }
        }

        /// <summary>
        /// Tagged as the default preview for implant libraries.
        /// TransformToNormalizedLibraryCoordinateSystem also checks whether this name is set.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.ImplantForImplantPlanning)]
        [IsPreviewMesh(ImplantLibraryType.Implant, true)]
        public string SelectedImplantForImplantPlanningFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantForImplantPlanningFilename != null)
                    return SelectedSubtype.ImplantForImplantPlanningFilename;
                if (SelectedType != null && SelectedType.ImplantForImplantPlanningFilename != null)
                    return SelectedType.ImplantForImplantPlanningFilename;
                return SelectedLibraryEntry.ImplantForImplantPlanningFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ImplantScrew)]
        public string SelectedImplantScrewFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantScrewFilename != null)
                    return SelectedSubtype.ImplantScrewFilename;
                if (SelectedType != null && SelectedType.ImplantScrewFilename != null)
                    return SelectedType.ImplantScrewFilename;
                return SelectedLibraryEntry.ImplantScrewFilename;
            }
        }

        /// <summary>
        /// Default preview for stock abutment libraries. IsMultiUnitAbutment and the secondary
        /// connection placement also check whether this name is set.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.StockAbutment)]
        [IsPreviewMesh(ImplantLibraryType.StockAbutment, true)]
        public string SelectedStockAbutmentFileName
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.StockAbutmentFileName != null)
                    return SelectedSubtype.StockAbutmentFileName;
                if (SelectedType != null && SelectedType.StockAbutmentFileName != null)
                    return SelectedType.StockAbutmentFileName;
                return SelectedLibraryEntry.StockAbutmentFileName;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.StockAbutmentSupport)]
        public string SelectedStockAbutmentSupportFileName
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.StockAbutmentSupportFileName != null)
                    return SelectedSubtype.StockAbutmentSupportFileName;
                if (SelectedType != null && SelectedType.StockAbutmentSupportFileName != null)
                    return SelectedType.StockAbutmentSupportFileName;
                return SelectedLibraryEntry.StockAbutmentSupportFileName;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.StockAbutmentCap)]
        public string SelectedStockAbutmentCapFileName
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.StockAbutmentCapFileNameSpecified)
                    return SelectedSubtype.StockAbutmentCapFileName;
                if (SelectedType != null && SelectedType.StockAbutmentCapFileNameSpecified)
                    return SelectedType.StockAbutmentCapFileName;
                return SelectedLibraryEntry.StockAbutmentCapFileName;
            }
        }

        /// <summary>
        /// Default preview for model analog libraries.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.ModelImplantLabAnalog)]
        [IsPreviewMesh(ImplantLibraryType.ModelAnalogLibrary, true)]
        public string SelectedImplantModelAnalogFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantModelAnalogFilename != null)
                    return SelectedSubtype.ImplantModelAnalogFilename;
                if (SelectedType != null && SelectedType.ImplantModelAnalogFilename != null)
                    return SelectedType.ImplantModelAnalogFilename;
                return SelectedLibraryEntry.ImplantModelAnalogFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ModelImplantLabAnalogRetention)]
        public string SelectedImplantModelAnalogRetentionFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantModelAnalogRetentionFilenameSpecified)
                    return SelectedSubtype.ImplantModelAnalogRetentionFilename;
                if (SelectedType != null && SelectedType.ImplantModelAnalogRetentionFilenameSpecified)
                    return SelectedType.ImplantModelAnalogRetentionFilename;
                return SelectedLibraryEntry.ImplantModelAnalogRetentionFilename;
            }
        }

        /// <summary>
        /// Default preview for fixation libraries. Fixation files are also measured by
        /// UpdateImplantPerFileProperties.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.Fixation)]
        [IsPreviewMesh(ImplantLibraryType.Fixation, true)]
        public string SelectedFixationFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.FixationFilenameSpecified)
                    return SelectedSubtype.FixationFilename;
                if (SelectedType != null && SelectedType.FixationFilenameSpecified)
                    return SelectedType.FixationFilename;
                return SelectedLibraryEntry.FixationFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.FixationSupport)]
        public string SelectedFixationSupportFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.FixationSupportFilenameSpecified)
                    return SelectedSubtype.FixationSupportFilename;
                if (SelectedType != null && SelectedType.FixationSupportFilenameSpecified)
                    return SelectedType.FixationSupportFilename;
                return SelectedLibraryEntry.FixationSupportFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.FixationSleeve)]
        public string SelectedFixationSleeveFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.FixationSleeveFilenameSpecified)
                    return SelectedSubtype.FixationSleeveFilename;
                if (SelectedType != null && SelectedType.FixationSleeveFilenameSpecified)
                    return SelectedType.FixationSleeveFilename;
                return SelectedLibraryEntry.FixationSleeveFilename;
            }
        }

        public IImplantLibraryEntry.OrientationSuggestionType? SelectedOrientationSuggestion
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OrientationSuggestionSpecified)
                    return SelectedSubtype.OrientationSuggestion;
                if (SelectedType != null && SelectedType.OrientationSuggestionSpecified)
                    return SelectedType.OrientationSuggestion;
                return SelectedLibraryEntry.OrientationSuggestion;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ScanAbutmentComplete)]
        public string SelectedMarkerCompleteFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MarkerCompleteFilenameSpecified)
                    return SelectedSubtype.MarkerCompleteFilename;
                if (SelectedType != null && SelectedType.MarkerCompleteFilenameSpecified)
                    return SelectedType.MarkerCompleteFilename;
                return SelectedLibraryEntry.MarkerCompleteFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentScrew)]
        public string SelectedScrewFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ScrewFilename != null)
                    return SelectedSubtype.ScrewFilename;
                if (SelectedType != null && SelectedType.ScrewFilename != null)
                    return SelectedType.ScrewFilename;
                return SelectedLibraryEntry.ScrewFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ScanAbutmentGeometry)]
        public string SelectedMarkerFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MarkerFilename != null)
                    return SelectedSubtype.MarkerFilename;
                if (SelectedType != null && SelectedType.MarkerFilename != null)
                    return SelectedType.MarkerFilename;
                return SelectedLibraryEntry.MarkerFilename;
            }
        }

        /// <summary>
        /// Default preview for post-and-core libraries. It is replaced by the generator's source
        /// file when dynamic screw channel generation applies.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.AbutmentSupport)]
        [IsPreviewMesh(ImplantLibraryType.PostAndCore, true)]
        public string SelectedSupportFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.SupportFilename != null)
                    return SelectedSubtype.SupportFilename;
                if (SelectedType != null && SelectedType.SupportFilename != null)
                    return SelectedType.SupportFilename;
                return SelectedLibraryEntry.SupportFilename;
            }
        }

        /// <summary>
        /// Default preview for CAD prosthetic libraries. SelectedContainsPremill also looks at this
        /// name.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.AbutmentInterface)]
        [IsPreviewMesh(ImplantLibraryType.CADProsthetic, true)]
        public string SelectedInterfaceFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.InterfaceFilename != null)
                    return SelectedSubtype.InterfaceFilename;
                if (SelectedType != null && SelectedType.InterfaceFilename != null)
                    return SelectedType.InterfaceFilename;
                return SelectedLibraryEntry.InterfaceFilename;
            }
        }

        /// <summary>
        /// The false flag keeps the collider out of the default preview map, so it does not collide
        /// with the interface file for CAD prosthetic libraries.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.AbutmentPremillCollider)]
        [IsPreviewMesh(ImplantLibraryType.CADProsthetic, false)]
        public string SelectedPremillAbutmentColliderFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.PremillAbutmentColliderFilename != null)
                    return SelectedSubtype.PremillAbutmentColliderFilename;
                if (SelectedType != null && SelectedType.PremillAbutmentColliderFilename != null)
                    return SelectedType.PremillAbutmentColliderFilename;
                return SelectedLibraryEntry.PremillAbutmentColliderFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentMinThickness)]
        public string SelectedMinimumThicknessFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MinimumThicknessFilename != null)
                    return SelectedSubtype.MinimumThicknessFilename;
                if (SelectedType != null && SelectedType.MinimumThicknessFilename != null)
                    return SelectedType.MinimumThicknessFilename;
                return SelectedLibraryEntry.MinimumThicknessFilename;
            }
        }

        /// <summary>
        /// NaN marks the construction parameter as unset at subtype and type level.
        /// </summary>
        public double SelectedMinimumThicknessFileContructionParam
        {
            get
            {
                if (SelectedSubtype != null && !double.IsNaN(SelectedSubtype.MinimumThicknessFileConstructionParam))
                    return SelectedSubtype.MinimumThicknessFileConstructionParam;
                if (SelectedType != null && !double.IsNaN(SelectedType.MinimumThicknessFileConstructionParam))
                    return SelectedType.MinimumThicknessFileConstructionParam;
                return SelectedLibraryEntry.MinimumThicknessFileConstructionParam;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentImplantTransitionCollider)]
        public string SelectedImplantTransitionColliderFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantTransitionColliderFilename != null)
                    return SelectedSubtype.ImplantTransitionColliderFilename;
                if (SelectedType != null && SelectedType.ImplantTransitionColliderFilename != null)
                    return SelectedType.ImplantTransitionColliderFilename;
                return SelectedLibraryEntry.ImplantTransitionColliderFilename;
            }
        }

        /// <summary>
        /// Unlike most cascades, this one tolerates a null library entry and returns null. A set
        /// but NaN value at any level is skipped.
        /// </summary>
        public double? SelectedImplantDrillChannelDiameter
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantDrillChannelDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantDrillChannelDiameter.Value))
                    return SelectedSubtype.ImplantDrillChannelDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantDrillChannelDiameter.HasValue && !double.IsNaN(SelectedType.ImplantDrillChannelDiameter.Value))
                    return SelectedType.ImplantDrillChannelDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantDrillChannelDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantDrillChannelDiameter.Value))
                    return SelectedLibraryEntry.ImplantDrillChannelDiameter.Value;
                return null;
            }
        }

        /// <summary>
        /// Measured length, filled only after UpdateImplantPerFileProperties has run for the
        /// implant, planning implant or fixation file. When it is missing and a debugger is
        /// attached, execution breaks before null is returned.
        /// </summary>
        public double? SelectedImplantLengthCalculated
        {
            get
            {
                if (_ImplantLength != null && !Double.IsNaN(_ImplantLength.Value))
                {
                    return _ImplantLength;
                }
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                return null;
            }
        }

        /// <summary>
        /// Same lookup without the debugger break. A stored NaN is returned as null.
        /// </summary>
        public double? SelectedImplantLengthFromReferenceCalculated
        {
            get
            {
                if (_ImplantLengthFromReference != null && !Double.IsNaN(_ImplantLengthFromReference.Value))
                {
                    return _ImplantLengthFromReference;
                }
                return null;
            }
        }

        /// <summary>
        /// The catalog value from the library XML, used for display. It is separate from the
        /// measured lengths above.
        /// </summary>
        public double? SelectedImplantLengthOfficialForDisplay
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantLength.HasValue && !double.IsNaN(SelectedSubtype.ImplantLength.Value))
                    return SelectedSubtype.ImplantLength.Value;
                if (SelectedType != null && SelectedType.ImplantLength.HasValue && !double.IsNaN(SelectedType.ImplantLength.Value))
                    return SelectedType.ImplantLength.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantLength.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantLength.Value))
                    return SelectedLibraryEntry.ImplantLength.Value;
                return null;
            }
        }

        /// <summary>
        /// Measured diameter from the per-file dictionary, with the same debugger break as the
        /// length getter.
        /// </summary>
        public double? SelectedImplantDiameterCalculated
        {
            get
            {
                if (_ImplantDiameter != null && !Double.IsNaN(_ImplantDiameter.Value))
                {
                    return _ImplantDiameter;
                }
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                return null;
            }
        }

        public double? SelectedImplantBodyDiameterOfficialForDisplay
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantBodyDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantBodyDiameter.Value))
                    return SelectedSubtype.ImplantBodyDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantBodyDiameter.HasValue && !double.IsNaN(SelectedType.ImplantBodyDiameter.Value))
                    return SelectedType.ImplantBodyDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantBodyDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantBodyDiameter.Value))
                    return SelectedLibraryEntry.ImplantBodyDiameter.Value;
                return null;
            }
        }

        /// <summary>
        /// Platform diameter is searched at all three levels before the general implant diameter
        /// is. An entry-level platform diameter therefore beats a subtype-level implant diameter.
        /// </summary>
        public double? SelectedImplantPlatformDiameterOfficialForDisplay
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantPlatformDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantPlatformDiameter.Value))
                    return SelectedSubtype.ImplantPlatformDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantPlatformDiameter.HasValue && !double.IsNaN(SelectedType.ImplantPlatformDiameter.Value))
                    return SelectedType.ImplantPlatformDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantPlatformDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantPlatformDiameter.Value))
                    return SelectedLibraryEntry.ImplantPlatformDiameter.Value;

                if (SelectedSubtype != null && SelectedSubtype.ImplantDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantDiameter.Value))
                    return SelectedSubtype.ImplantDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantDiameter.HasValue && !double.IsNaN(SelectedType.ImplantDiameter.Value))
                    return SelectedType.ImplantDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantDiameter.Value))
                    return SelectedLibraryEntry.ImplantDiameter.Value;
                return null;
            }
        }

        public double? SelectedImplantDiameterOfficialForDisplay
        {
            get
            {
                return SelectedImplantPlatformDiameterOfficialForDisplay;
            }
        }

        /// <summary>
        /// The Specified flag decides each level. The range value itself is returned through
        /// .Value.
        /// </summary>
        public MinMaxDoubleNullable? SelectedHeightAbutmentLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.HeightAbutmentLimitSpecified)
                    return SelectedSubtype.HeightAbutmentLimit.Value;
                if (SelectedType != null && SelectedType.HeightAbutmentLimitSpecified)
                    return SelectedType.HeightAbutmentLimit.Value;
                return SelectedLibraryEntry.HeightAbutmentLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedHeightAbutmentPostLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.HeightAbutmentPostLimitSpecified)
                    return SelectedSubtype.HeightAbutmentPostLimit.Value;
                if (SelectedType != null && SelectedType.HeightAbutmentPostLimitSpecified)
                    return SelectedType.HeightAbutmentPostLimit.Value;
                return SelectedLibraryEntry.HeightAbutmentPostLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedGingivalMarginDiameterLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.GingivalMarginDiameterLimitSpecified)
                    return SelectedSubtype.GingivalMarginDiameterLimit.Value;
                if (SelectedType != null && SelectedType.GingivalMarginDiameterLimitSpecified)
                    return SelectedType.GingivalMarginDiameterLimit.Value;
                return SelectedLibraryEntry.GingivalMarginDiameterLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedGingivalMarginHeightLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.GingivalMarginHeightLimitSpecified)
                    return SelectedSubtype.GingivalMarginHeightLimit.Value;
                if (SelectedType != null && SelectedType.GingivalMarginHeightLimitSpecified)
                    return SelectedType.GingivalMarginHeightLimit.Value;
                return SelectedLibraryEntry.GingivalMarginHeightLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedAngulationAbutmentLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulationAbutmentLimitSpecified)
                    return SelectedSubtype.AngulationAbutmentLimit.Value;
                if (SelectedType != null && SelectedType.AngulationAbutmentLimitSpecified)
                    return SelectedType.AngulationAbutmentLimit.Value;

                // slightly wrong because it assumes limit is lesser/equal than legacy xml tag
                if (SelectedLibraryEntry.AngulationAbutmentLimit != null)
                    return SelectedLibraryEntry.AngulationAbutmentLimit.Value;
                // When no level has the range form, the older single angle value becomes a range
                // with no minimum. For example, 30 gives (null, 30). A library-level range still
                // wins over a subtype-level angle.
                if (SelectedSubtype != null && SelectedSubtype.AngleLimit.HasValue && !double.IsNaN(SelectedSubtype.AngleLimit.Value))
                    return new MinMaxDoubleNullable(null, SelectedSubtype.AngleLimit.Value);
                if (SelectedType != null && SelectedType.AngleLimit.HasValue && !double.IsNaN(SelectedType.AngleLimit.Value))
                    return new MinMaxDoubleNullable(null, SelectedType.AngleLimit.Value);
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.AngleLimit.HasValue && !double.IsNaN(SelectedLibraryEntry.AngleLimit.Value))
                    return new MinMaxDoubleNullable(null, SelectedLibraryEntry.AngleLimit.Value);

                return null;
            }
        }

        public MinMaxDoubleNullable? SelectedAngulationAbutmentTaperLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulationAbutmentTaperLimitSpecified)
                    return SelectedSubtype.AngulationAbutmentTaperLimit.Value;
                if (SelectedType != null && SelectedType.AngulationAbutmentTaperLimitSpecified)
                    return SelectedType.AngulationAbutmentTaperLimit.Value;
                return SelectedLibraryEntry.AngulationAbutmentTaperLimit;
            }
        }
        public Vec3 SelectedReferencePointForAbutmentLimits
        {
            get
            {
                return SelectedReferencePoint;
            }
        }
        /// <summary>
        /// Returns the reference point in world space. It throws for a missing or empty part, or
        /// when the file-load matrix is missing, NaN or zero; Matrix4.Zero stands in for a missing
        /// matrix so that it fails the same test.
        /// </summary>
        public Vec3 CalculateReferencePointForAbutmentLimits(ToothPart abutmentSupport)
        {
            if (abutmentSupport == null || abutmentSupport.VertexCount == 0)
            {
                throw new Exception("Empty abutment support");
            }
            Matrix4 matrix = abutmentSupport.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Zero;
            if (matrix.isNaN_Or_Infinity || matrix.isZero)
            {
                throw new Exception("Invalid abutment support ImplantMatrixOnFileLoad");
            }
            // The file-load matrix is applied before the current world matrix, following the order
            // in which the part was placed.
            matrix = matrix * abutmentSupport.MatrixToWorld;
            return matrix * SelectedReferencePointForAbutmentLimits;
        }

        public string SelectedRestrictToTeeth
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RestrictToTeethSpecified)
                    return SelectedSubtype.RestrictToTeeth;
                if (SelectedType != null && SelectedType.RestrictToTeethSpecified)
                    return SelectedType.RestrictToTeeth;
                return SelectedLibraryEntry.RestrictToTeeth;
            }
        }
        /// <summary>
        /// Parses the comma-separated tooth restriction. Entries that do not parse or are not valid
        /// tooth numbers are dropped. For example, "11,12,abc" keeps 11 and 12 if ToothSorter
        /// accepts them.
        /// </summary>
        public IEnumerable<int> SelectedRestrictToTeethList
        {
            get
            {
                var ret = new List<int>();
                var restrictToTeethList = SelectedRestrictToTeeth;
                if (string.IsNullOrWhiteSpace(restrictToTeethList))
                    return ret;
                foreach (var strToothNumber in restrictToTeethList.Split(',', StringSplitOptions.None))
                {
                    int toothNumber;
                    // Int32.TryParse allows leading and trailing spaces, so "11, 12" also yields
                    // 12.
                    if (Int32.TryParse(strToothNumber, out toothNumber) && ToothSorter.VALID_TOOTH_NUMBER(toothNumber))
                        ret.Add(toothNumber);
                }
                return ret;
            }
        }

        public MinMaxDoubleNullable? SelectedBridgeLengthLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeLengthLimitSpecified)
                    return SelectedSubtype.BridgeLengthLimit.Value;
                if (SelectedType != null && SelectedType.BridgeLengthLimitSpecified)
                    return SelectedType.BridgeLengthLimit.Value;
                return SelectedLibraryEntry.BridgeLengthLimit;
            }
        }
        public MinMaxDoubleNullable? SelectedBridgeLengthOverallLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeLengthOverallLimitSpecified)
                    return SelectedSubtype.BridgeLengthOverallLimit.Value;
                if (SelectedType != null && SelectedType.BridgeLengthOverallLimitSpecified)
                    return SelectedType.BridgeLengthOverallLimit.Value;
                return SelectedLibraryEntry.BridgeLengthOverallLimit;
            }
        }
        public MinMaxDoubleNullable? SelectedBridgeExtensionLengthLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeExtensionLengthLimitSpecified)
                    return SelectedSubtype.BridgeExtensionLengthLimit.Value;
                if (SelectedType != null && SelectedType.BridgeExtensionLengthLimitSpecified)
                    return SelectedType.BridgeExtensionLengthLimit.Value;
                return SelectedLibraryEntry.BridgeExtensionLengthLimit;
            }
        }
        public MinMaxDoubleNullable? SelectedBridgeExtensionLengthSingleUnitLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeExtensionLengthSingleUnitLimitSpecified)
                    return SelectedSubtype.BridgeExtensionLengthSingleUnitLimit.Value;
                if (SelectedType != null && SelectedType.BridgeExtensionLengthSingleUnitLimitSpecified)
                    return SelectedType.BridgeExtensionLengthSingleUnitLimit.Value;
                return SelectedLibraryEntry.BridgeExtensionLengthSingleUnitLimit;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ImplantDummyObject)]
        public string SelectedImplantDummyObjectFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantDummyObjectFilename != null)
                    return SelectedSubtype.ImplantDummyObjectFilename;
                if (SelectedType != null && SelectedType.ImplantDummyObjectFilename != null)
                    return SelectedType.ImplantDummyObjectFilename;
                return SelectedLibraryEntry.ImplantDummyObjectFilename;
            }
        }

        public int? SelectedOEMSpecificAngulatedScrewChannelType
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OEMSpecificAngulatedScrewChannelTypeSpecified)
                    return SelectedSubtype.OEMSpecificAngulatedScrewChannelType;

                if (SelectedType != null && SelectedType.OEMSpecificAngulatedScrewChannelTypeSpecified)
                    return SelectedType.OEMSpecificAngulatedScrewChannelType;

                return SelectedLibraryEntry.OEMSpecificAngulatedScrewChannelType;
            }
        }

        public int? SelectedOEMSpecificPlatformType
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OEMSpecificPlatformTypeSpecified)
                    return SelectedSubtype.OEMSpecificPlatformType;

                if (SelectedType != null && SelectedType.OEMSpecificPlatformTypeSpecified)
                    return SelectedType.OEMSpecificPlatformType;

                return SelectedLibraryEntry.OEMSpecificPlatformType;
            }
        }

        public string SelectedOEMAllowDirectMillingWithoutInterfaceInCAMKeywords
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OEMAllowDirectMillingWithoutInterfaceInCAMKeywordsSpecified)
                    return SelectedSubtype.OEMAllowDirectMillingWithoutInterfaceInCAMKeywords;

                if (SelectedType != null && SelectedType.OEMAllowDirectMillingWithoutInterfaceInCAMKeywordsSpecified)
                    return SelectedType.OEMAllowDirectMillingWithoutInterfaceInCAMKeywords;

                return SelectedLibraryEntry.OEMAllowDirectMillingWithoutInterfaceInCAMKeywords;
            }
        }

        public bool IsSelectedAllowedForTooth(Tooth t)
        {
            if (t == null)
                return false;
            return IsSelectedAllowedForTooth(t.ToothNumber);
        }
        public bool IsSelectedAllowedForTooth(int tn)
        {
            if (ToothSorter.INVALID_TOOTH_NUMBER(tn))
                return false;
            // An empty list (no restriction, or nothing valid) allows every valid tooth. The list
            // is rebuilt on each read, so this method parses the string twice.
            if (SelectedRestrictToTeethList.Count() == 0)
                return true;
            return SelectedRestrictToTeethList.Contains(tn);
        }
        public bool IsSelectedAllowedForTeeth(IEnumerable<Tooth> teeth, bool requireOneElseAll)
        {
            if (teeth == null)
                return false;
            return IsSelectedAllowedForTeeth(teeth.Where((t) => (t != null)).Select((t) => (t.ToothNumber)), requireOneElseAll);
        }

        /// <summary>
        /// With requireOneElseAll true, the first allowed tooth gives true. With false, the first
        /// disallowed tooth gives false. After the loop, an empty sequence gives true in all-mode
        /// and false in any-mode. For example, {11, 21} with only 11 allowed gives true in any-mode
        /// and false in all-mode.
        /// </summary>
        public bool IsSelectedAllowedForTeeth(IEnumerable<int> teeth, bool requireOneElseAll)
        {
            if (teeth == null)
                return false;
            foreach (var toothNumber in teeth)
            {
                var currentTest = IsSelectedAllowedForTooth(toothNumber);
                if (currentTest == false && requireOneElseAll == false)
                    return false;
                if (currentTest == true && requireOneElseAll == true)
                    return true;
            }
            return requireOneElseAll == false;
        }

        /// <summary>
        /// Walks the library tree depth-first on a throwaway config, so the caller's selection is
        /// never changed. Only leaves are tested, and the walk stops at the first leaf that meets
        /// the condition.
        /// </summary>
        public static bool IsOrContainsEntryWithCondition(IImplantLibraryEntry e, Func<ImplantConfig, bool> condition)
        {
            return IsOrContainsEntryWithCondition(e, new ImplantConfig(), condition);
        }

        private static bool IsOrContainsEntryWithCondition(IImplantLibraryEntry e, ImplantConfig c, Func<ImplantConfig, bool> condition)
        {
            // Each call selects this node and clears the levels below it, so moving to a sibling
            // branch never keeps a stale subtype.
            c.SetSelectedRecursive(e);
            if (e.HasChilds == false)
                return condition(c);
            foreach (IImplantLibraryEntry child in e.Childs)
            {
                if (IsOrContainsEntryWithCondition(child, c, condition))
                    return true;
            }
            return false;
        }

        public bool SelectedIsOrContainsEntryWithCondition(Func<ImplantConfig, bool> condition)
        {
            return IsOrContainsEntryWithCondition(SelectedSubTypeOrTypeOrLibraryEntry, condition);
        }

        public string SelectedFileNameForToothpartType(ToothPartType tp)
        {
            return SelectedFileNameForToothpartType(tp, this);
        }
        /// <summary>
        /// Reads the mapped filename property by reflection on the given config. An unmapped part
        /// type returns null, and the assertion fires only when Viewer.CustomerID is 0.
        /// </summary>
        static private string SelectedFileNameForToothpartType(ToothPartType tp, ImplantConfig c)
        {
            if (!_toothPartTypeProperties.TryGetValue(tp, out var prop))
            {
                if (Viewer.CustomerID == 0)
                    Trace.Assert(false, $"{nameof(_toothPartTypeProperties)} in {typeof(ImplantConfig).Name} doesn't contain an entry for {nameof(ToothPartType)} {tp}. " +
                        $"Either {tp} doesn't belong to {typeof(ImplantConfig).Name} or the filename property hasn't been marked with {nameof(ToothPartTypeAttribute)} yet");
                return null;
            }

            return (string)prop.GetValue(c);
        }

        public static bool IsOrContainsEntryWithRequiredParts(IImplantLibraryEntry entry, ToothPartTypeCollection requiredParts)
        {
            // Uses GetFilenameOfTheMeshUsedFor on each visited config, so dynamic screw channel
            // supports are judged by their generation source file.
            return IsOrContainsEntryWithCondition(entry, (c) => {
                foreach (var tpt in requiredParts)
                    if (string.IsNullOrWhiteSpace(c.GetFilenameOfTheMeshUsedFor(tpt)))
                        return false;
                return true;
            });
        }
        public bool SelectedIsOrContainsEntryWithRequiredParts(ToothPartTypeCollection requiredParts)
        {
            // Reads the plain mapped filename properties without the generator substitution used
            // by the static overload.
            return SelectedIsOrContainsEntryWithCondition((c) => {
                foreach (var tpt in requiredParts)
                    if (string.IsNullOrWhiteSpace(SelectedFileNameForToothpartType(tpt,c)))
                        return false;
                return true;
            });
        }

        /// <summary>
        /// A stock abutment library without a support file.
        /// </summary>
        public bool IsMultiUnitAbutment => SelectedLibraryEntry != null
            && SelectedLibraryEntry.LibraryType == ImplantLibraryType.StockAbutment
                && String.IsNullOrEmpty(SelectedStockAbutmentSupportFileName);


        /// <summary>
        /// Unlike most cascades, the entry level also checks its Specified flag. The fallback is a
        /// new empty list that is not stored anywhere.
        /// </summary>
        public List<string> SelectedImplantConnectionIDs
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantConnectionIDsSpecified)
                    return SelectedSubtype.ImplantConnectionIDs;

                if (SelectedType != null && SelectedType.ImplantConnectionIDsSpecified)
                    return SelectedType.ImplantConnectionIDs;

                if (SelectedLibraryEntry.ImplantConnectionIDsSpecified)
                    return SelectedLibraryEntry.ImplantConnectionIDs;

                return new List<string>();
            }
        }

        /// <summary>
        /// Falls back to the empty string when no level specifies an ID.
        /// </summary>
        public string SelectedImplantID
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantIDSpecified)
                    return SelectedSubtype.ImplantID;

                if (SelectedType != null && SelectedType.ImplantIDSpecified)
                    return SelectedType.ImplantID;

                if (SelectedLibraryEntry.ImplantIDSpecified)
                    return SelectedLibraryEntry.ImplantID;

                return "";
            }
        }

        public string SelectedImplantCompatibilityID
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantCompatibilityIDSpecified)
                    return SelectedSubtype.ImplantCompatibilityID;

                if (SelectedType != null && SelectedType.ImplantCompatibilityIDSpecified)
                    return SelectedType.ImplantCompatibilityID;

                if (SelectedLibraryEntry.ImplantCompatibilityIDSpecified)
                    return SelectedLibraryEntry.ImplantCompatibilityID;

                return "";
            }
        }
        /// <summary>
        /// A non-blank compatibility ID wins. Otherwise the implant ID is returned, possibly "".
        /// </summary>
        public string GetCompatibilityIDOrImplantID()
        {
            if (!string.IsNullOrWhiteSpace(SelectedImplantCompatibilityID))
                return SelectedImplantCompatibilityID;
            return SelectedImplantID;
        }

        /// <summary>
        /// Points the selected type and subtype back at the current selection, which makes the
        /// parent checks in IsSelectionValid pass for them.
        /// </summary>
        public void RefreshParents()
        {
            if (SelectedType != null)
            {
                SelectedType.Parent = SelectedLibraryEntry;
            }
            if (SelectedSubtype != null)
            {
                SelectedSubtype.Parent = SelectedType;
            }
        }

        public double? SelectedBoneHeightOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BoneHeightOffsetSpecified)
                    return SelectedSubtype.BoneHeightOffset;
                if (SelectedType != null && SelectedType.BoneHeightOffsetSpecified)
                    return SelectedType.BoneHeightOffset;
                return SelectedLibraryEntry.BoneHeightOffset;
            }
        }

        public List<string> SelectedSecondaryStructureIDs
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.SecondaryConnectionIDsSpecified)
                    return SelectedSubtype.SecondaryConnectionIDs;
                if (SelectedType != null && SelectedType.SecondaryConnectionIDsSpecified)
                    return SelectedType.SecondaryConnectionIDs;
                if (SelectedLibraryEntry.SecondaryConnectionIDsSpecified)
                    return SelectedLibraryEntry.SecondaryConnectionIDs;
                return new List<string>();
            }
        }

        /// <summary>
        /// True if the current selection or any leaf below it is a premill selection.
        /// </summary>
        public bool SelectedContainsEntryWithPremill
        {
            get
            {
                return SelectedIsOrContainsEntryWithCondition((c) => c.SelectedContainsPremill);
            }
        }

        /// <summary>
        /// Premill means the selection has an interface file but is not flagged as having an
        /// interface.
        /// </summary>
        public bool SelectedContainsPremill
        {
            get
            {
                return !SelectedIsWithInterface && !String.IsNullOrWhiteSpace(SelectedInterfaceFilename);
            }
        }

        public Vec3 SelectedPremillAxisAsymmetric
        {
            get
            {
                if (SelectedSubtype != null && !SelectedSubtype.PremillAxisAsymmetric.isNaN)
                    return SelectedSubtype.PremillAxisAsymmetric;
                if (SelectedType != null && !SelectedType.PremillAxisAsymmetric.isNaN)
                    return SelectedType.PremillAxisAsymmetric;
                return SelectedLibraryEntry.PremillAxisAsymmetric;
            }
        }

        public double SelectedPremillHeight
        {
            get
            {
                if (SelectedSubtype != null && !Double.IsNaN(SelectedSubtype.PremillHeight))
                    return SelectedSubtype.PremillHeight;
                if (SelectedType != null && !Double.IsNaN(SelectedType.PremillHeight))
                    return SelectedType.PremillHeight;
                return SelectedLibraryEntry.PremillHeight;
            }
        }

        /// <summary>
        /// The application-wide usable height applies only when no level sets one and the premill
        /// height is positive. Otherwise the result is NaN, which skips the premill cut in
        /// LoadImplantPart.
        /// </summary>
        public double SelectedPremillUsableHeightLimitFromTop
        {
            get
            {
                if (SelectedSubtype != null && !Double.IsNaN(SelectedSubtype.PremillUsableHeightLimitFromTop))
                    return SelectedSubtype.PremillUsableHeightLimitFromTop;
                if (SelectedType != null && !Double.IsNaN(SelectedType.PremillUsableHeightLimitFromTop))
                    return SelectedType.PremillUsableHeightLimitFromTop;
                if (SelectedLibraryEntry != null && !Double.IsNaN(SelectedLibraryEntry.PremillUsableHeightLimitFromTop))
                    return SelectedLibraryEntry.PremillUsableHeightLimitFromTop;
                if (!double.IsNaN(SelectedPremillHeight) && SelectedPremillHeight > 0.0)
                    return Config.ApplicationSettings.PremillAbutmentsUsableHeightLimitFromTop;

                return double.NaN;
            }
        }

        /// <summary>
        /// NaN when no level specifies it. This value feeds
        /// SelectedMatrixToReferenceCoordinateSystem and the length-from-reference measurement.
        /// </summary>
        public double SelectedReferenceHeightOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ReferenceHeightOffsetSpecified)
                    return SelectedSubtype.ReferenceHeightOffset.Value;
                if (SelectedType != null && SelectedType.ReferenceHeightOffsetSpecified)
                    return SelectedType.ReferenceHeightOffset.Value;
                if (SelectedLibraryEntry.ReferenceHeightOffsetSpecified)
                    return SelectedLibraryEntry.ReferenceHeightOffset.Value;
                return double.NaN;
            }
        }

        public double? SelectedBoneLevelToCatalogOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BoneLevelToCatalogOffsetSpecified)
                    return SelectedSubtype.BoneLevelToCatalogOffset;
                if (SelectedType != null && SelectedType.BoneLevelToCatalogOffsetSpecified)
                    return SelectedType.BoneLevelToCatalogOffset;
                return SelectedLibraryEntry.BoneLevelToCatalogOffset;
            }
        }

        public string SelectedPreviewIconFilename => SelectedLibraryEntry.PreviewIconFilename;
        public string SelectedPreviewV4IconFilename => SelectedLibraryEntry.PreviewV4IconFilename;
        public string SelectedSupplierIconFilename => SelectedLibraryEntry.SupplierIconFilename;
        public string SelectedSupplierV4IconFilename => SelectedLibraryEntry.SupplierV4IconFilename;

        // Transform this point with SelectedMatrixToReferenceCoordinateSystem.Inv
        public Vec3 SelectedReferencePoint
        {
            // Returns the origin of the reference system expressed in library coordinates. When
            // the inverse matrix is NaN, zero or identity, the origin (0,0,0) is returned
            // unchanged.
            get
            {
                var ret = Vec3.Zero;
                var toCoord = SelectedMatrixToReferenceCoordinateSystem.Inverse();
                if (toCoord.isNaN_Or_Infinity == false && toCoord.isZero == false && toCoord.isIdentity == false)
                    ret = toCoord * ret;
                return ret;
            }
        }

        /// <summary>
        /// Same mapping as CalculateReferencePointForAbutmentLimits, but using the implant's stored
        /// file-load matrix, with the same exceptions for empty parts and missing matrices.
        /// </summary>
        public Vec3 CalculateReferencePointForImplant(ToothPart implant)
        {
            if (implant == null || implant.VertexCount == 0)
            {
                throw new Exception("Empty Implant");
            }
            Matrix4 matrix = implant.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Zero;
            if (matrix.isNaN_Or_Infinity || matrix.isZero)
            {
                throw new Exception("Invalid implant ImplantMatrixOnFileLoad");
            }
            matrix = matrix * implant.MatrixToWorld;
            return matrix * SelectedReferencePoint;
        }

        /// <summary>
        /// Requires a secondary connection matrix at some level, because .Value throws otherwise.
        /// </summary>
        public Vec3 SelectedSecondaryConnectionReferencePoint
        {
            get
            {
                return SelectedMatrixToSecondaryConnection.Value.Mult(SelectedReferencePoint);
            }
        }

        public double SelectedReferenceRotationOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ReferenceRotationOffsetSpecified)
                    return SelectedSubtype.ReferenceRotationOffset.Value;
                if (SelectedType != null && SelectedType.ReferenceRotationOffsetSpecified)
                    return SelectedType.ReferenceRotationOffset.Value;
                if (SelectedLibraryEntry.ReferenceRotationOffsetSpecified)
                    return SelectedLibraryEntry.ReferenceRotationOffset.Value;
                return double.NaN;
            }
        }

        public double SelectedRotationMarkerToReferenceOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RotationMarkerToReferenceOffsetSpecified)
                    return SelectedSubtype.RotationMarkerToReferenceOffset.Value;
                if (SelectedType != null && SelectedType.RotationMarkerToReferenceOffsetSpecified)
                    return SelectedType.RotationMarkerToReferenceOffset.Value;
                if (SelectedLibraryEntry.RotationMarkerToReferenceOffsetSpecified)
                    return SelectedLibraryEntry.RotationMarkerToReferenceOffset.Value;
                return double.NaN;
            }
        }

        /// <summary>
        /// Color.Empty is returned when nothing is set at any level.
        /// </summary>
        public System.Drawing.Color SelectedReferenceColor
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ReferenceColorSpecified)
                    return SelectedSubtype.ReferenceColor.Value;
                if (SelectedType != null && SelectedType.ReferenceColorSpecified)
                    return SelectedType.ReferenceColor.Value;
                return SelectedLibraryEntry.ReferenceColor ?? System.Drawing.Color.Empty;
            }
        }

        public int? SelectedRotationLockCount
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RotationLockCountSpecified)
                    return SelectedSubtype.RotationLockCount.Value;
                if (SelectedType != null && SelectedType.RotationLockCountSpecified)
                    return SelectedType.RotationLockCount.Value;
                if (SelectedLibraryEntry.RotationLockCountSpecified)
                    return SelectedLibraryEntry.RotationLockCount.Value;
                return null;
            }
        }
        /// <summary>
        /// Built from the occlusal axis, the reference height offset and the rotation offset. Unset
        /// offsets are NaN and are passed through as they are.
        /// </summary>
        public Matrix4 SelectedMatrixToReferenceCoordinateSystem
        {
            get
            {
                return ImplantLibraryReferenceCoordinateSystem.GetMatrixToReferenceCoordinateSystem(SelectedAxisOcclusal, SelectedReferenceHeightOffset, SelectedReferenceRotationOffset);
            }
        }

        public Matrix4? SelectedMatrixToSecondaryConnection
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MatrixToSecondaryConnectionSpecified)
                    return SelectedSubtype.MatrixToSecondaryConnection.Value;
                if (SelectedType != null && SelectedType.MatrixToSecondaryConnectionSpecified)
                    return SelectedType.MatrixToSecondaryConnection.Value;
                if (SelectedLibraryEntry.MatrixToSecondaryConnectionSpecified)
                    return SelectedLibraryEntry.MatrixToSecondaryConnection.Value;
                return null;
            }
        }

        /// <summary>
        /// Measurement caches keyed by relative mesh filename and filled by
        /// UpdateImplantPerFileProperties. Clone passes the same instances to its copy.
        /// </summary>
        private IDictionary<string, double> _ImplantLengthForFile = new Dictionary<string, double>();

        private IDictionary<string, double> _ImplantLengthFromReferenceForFile = new Dictionary<string, double>();

        private IDictionary<string, double> _ImplantDiameterForFile = new Dictionary<string, double>();

        /// <summary>
        /// Lookup order is planning implant file, then implant file, then fixation file. Diameter
        /// and length-from-reference consult only the first two.
        /// </summary>
        private double? _ImplantLength
        {
            get
            {
                double value;
                if (!string.IsNullOrWhiteSpace(SelectedImplantForImplantPlanningFilename)
                    && _ImplantLengthForFile.TryGetValue(SelectedImplantForImplantPlanningFilename, out value))
                    return value;
                if (!string.IsNullOrWhiteSpace(SelectedImplantFilename)
                    && _ImplantLengthForFile.TryGetValue(SelectedImplantFilename, out value))
                    return value;
                if (!string.IsNullOrWhiteSpace(SelectedFixationFilename)
                    && _ImplantLengthForFile.TryGetValue(SelectedFixationFilename, out value))
                    return value;
                return null;
            }
        }

        private double? _ImplantLengthFromReference
        {
            get
            {
                double value;
                // This getter tolerates a null dictionary. The length and diameter getters
                // dereference theirs directly.
                if (_ImplantLengthFromReferenceForFile!=null && !string.IsNullOrWhiteSpace(SelectedImplantForImplantPlanningFilename)
                    && _ImplantLengthFromReferenceForFile.TryGetValue(SelectedImplantForImplantPlanningFilename, out value))
                    return value;
                if (_ImplantLengthFromReferenceForFile != null && !string.IsNullOrWhiteSpace(SelectedImplantFilename)
                    && _ImplantLengthFromReferenceForFile.TryGetValue(SelectedImplantFilename, out value))
                    return value;
                return null;
            }
        }

        private double? _ImplantDiameter
        {
            get
            {
                double value;
                if (!string.IsNullOrWhiteSpace(SelectedImplantForImplantPlanningFilename) &&
                    _ImplantDiameterForFile.TryGetValue(SelectedImplantForImplantPlanningFilename, out value))
                    return value;
                if (!string.IsNullOrWhiteSpace(SelectedImplantFilename) &&
                    _ImplantDiameterForFile.TryGetValue(SelectedImplantFilename, out value))
                    return value;
                return null;
            }
        }

        public ImplantConfig()
        {
        }

        /// <summary>
        /// Public fields. Assigning them directly does not reset warnings or check parents, unlike
        /// the SelectedLibraryEntry setter.
        /// </summary>
        public ImplantTypeConfig SelectedType;
        public ImplantSubtypeConfig SelectedSubtype;

        /// <summary>
        /// Public backing field. Clone writes it directly so that the copied warning state
        /// survives.
        /// </summary>
        public ImplantLibraryEntry _selectedLibraryEntry;
        public ImplantLibraryEntry SelectedLibraryEntry
        {
            get
            {
                return _selectedLibraryEntry;
            }
            set
            {
                // Any change of library entry, including assigning the same one again, discards
                // warnings, refusals and the IsSigned result for the previous selection.
                ResetWarnings();
                _selectedLibraryEntry = value;
            }
        }
        /// <summary>
        /// Returns every warning flag to its initial state and marks the config signed again. The
        /// refusal flag becomes false, not null, but both read as false.
        /// </summary>
        public void ResetWarnings()
        {
            _warningDisplayed = false;
            _warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties = null;
            _warningDisplayed_doNotUseUnsigned = false;
            _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart = null;
            IsSigned = true;
        }

        /// <summary>
        /// Selects an ImplantLibraryEntry from this library by keywords, optionally auto-selecting type and subtype by rotation lock.
        /// Returns false if the library could not be found.
        /// </summary>
        /// <returns></returns>
        public bool SelectByKeywords(string library, string type, string subtype, bool? autoselectWithOrWithoutRotationLock)
        {
            // The assignment goes through the setter, so selecting by keyword always resets the
            // warning state.
            SelectedLibraryEntry = ImplantLibrary.GetByKeyword(library);
            if (SelectedLibraryEntry == null)
                return false;

            // SelectedType and SelectedSubtype are not cleared beforehand, so with no keyword and
            // no matching type section they keep earlier values.
            if (type != null)
            {
                SelectedType = SelectedLibraryEntry.GetByKeyword(type);
            }
            else if (autoselectWithOrWithoutRotationLock != null)
            {
                if (SelectedLibraryEntry.TypeConfig.Count > 0)
                {
                    //select the first type-section with exactly this rotation lock value, if no such type-section exists with the rotation lock specified on the configuration level, select that.
                    foreach (var tc in SelectedLibraryEntry.TypeConfig)
                    {
                        // && binds tighter than ||. A type matches if it sets the wanted lock
                        // value itself, or sets nothing while the library entry has the wanted
                        // value. For example, with true wanted, a type with null under an entry
                        // with true is chosen.
                        if (tc.IsWithRotationLock != null
                            && tc.IsWithRotationLock == autoselectWithOrWithoutRotationLock
                                || tc.IsWithRotationLock == null
                                    && SelectedLibraryEntry.IsWithRotationLock == autoselectWithOrWithoutRotationLock)
                        {
                            SelectedType = tc;
                            break;
                        }
                    }
                }
            }

            if (SelectedType != null)
            {
                // An explicit subtype keyword wins over automatic selection.
                if (subtype != null)
                {
                    SelectedSubtype = SelectedType.GetByKeyword(subtype);
                }
                else if (autoselectWithOrWithoutRotationLock != null && SelectedType.SubtypeConfig.Count > 0)
                {
                    //select the first subtype-section with exactly this rotation lock value, if no such subtype-section exists neither with the rotation lock specified on the type-level nor the configuration level, select that.
                    foreach (var tc in SelectedType.SubtypeConfig)
                    {
                        // A subtype matches on its own value. If it sets none, it inherits from
                        // the type, or from the entry when the type sets none either.
                        if (tc.IsWithRotationLock != null
                            && tc.IsWithRotationLock == autoselectWithOrWithoutRotationLock
                                || tc.IsWithRotationLock == null &&
                                    (SelectedType.IsWithRotationLock == autoselectWithOrWithoutRotationLock
                                       || SelectedType.IsWithRotationLock == null
                                        && SelectedLibraryEntry.IsWithRotationLock == autoselectWithOrWithoutRotationLock))
                        {
                            SelectedSubtype = tc;
                            break;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A selection is valid when it has an entry, every level that has children has a selected
        /// child, each Parent link points to the selected level above, and no subtype is selected
        /// without a type.
        /// </summary>
        public bool IsSelectionValid()
        {
            if (SelectedLibraryEntry == null)
                return false;
            if (SelectedType == null && SelectedLibraryEntry.HasChilds == true)
                return false;
            if (SelectedType != null && SelectedSubtype == null && SelectedType.HasChilds == true)
                return false;
            if (SelectedType != null && SelectedType.Parent != SelectedLibraryEntry)
                return false;
            if (SelectedSubtype != null && SelectedSubtype.Parent != SelectedType)
                return false;
            if (SelectedType == null && SelectedSubtype != null)
                return false;
            return true;
        }

        public List<ToothPart> LoadPartsByPassConfiguationFilesAndApplyPositionAxisRotation(Scene scene, Matrix4 overrideByThisMatrix)
        {
            if (IsSelectionValid() == false)
                return null;

            // The scan adapter part is added only when the setting is on and it is not already in
            // the list.
            var partsToLoadFromLibrary = ToothPartTypeCollection.ImplantPartsToLoadFromLibrary;
            if (Config.ApplicationSettings.ImplantPositionLoadScanAdapter)
                if (partsToLoadFromLibrary.Contains(ToothPartType.ScanAbutmentGeometry) == false)
                    partsToLoadFromLibrary.Add(ToothPartType.ScanAbutmentGeometry);
            // Asks once for the whole set before any mesh is loaded. Only an explicit false
            // aborts, while true or null continue.
            if (AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties(partsToLoadFromLibrary) == false)
                return null;

            List<ToothPart> ret = new List<ToothPart>();
            // Every part is loaded with the same override matrix. Parts that return null are left
            // out, so the list may be shorter than the requested set or empty.
            foreach (ToothPartType l in partsToLoadFromLibrary)
            {
                var c = LoadImplantPart(scene, l, overrideByThisMatrix);
                if(c!=null)
                {
                    AdjustLoadedPartDefaultVisibilityIfNeccessary(c, true);
                    ret.Add(c);
                }
            }
            return ret;
        }

        public void AdjustLoadedPartDefaultVisibilityIfNeccessary(ToothPart ipart, bool fromImplantConfig)
        {
            if (ipart == null)
                return;

            var partType = ipart.PartType;

            // Scan adapter parts loaded through the config take their visibility from the
            // application setting.
            if (fromImplantConfig && ipart.PartType == ToothPartType.ScanAbutmentGeometry)
                ipart.Visible = Config.ApplicationSettings.ImplantPositionLoadScanAdapterVisible;
            // When colliders are hidden by default, both collider types are hidden. An interface
            // part is hidden as well if it serves as a collider, that is, when the setting allows
            // it and the selection has no interface.
            if (Config.ApplicationSettings.PremillAbutmentsUseColliderHideByDefault)
                if (partType == ToothPartType.AbutmentImplantTransitionCollider ||
                    partType == ToothPartType.AbutmentPremillCollider ||
                   (partType == ToothPartType.AbutmentInterface 
                    && Config.ApplicationSettings.PremillAbutmentUseAbutmentInterfaceCollidersIfPossible && SelectedIsWithInterface == false))
                    ipart.Visible = false;
        }

        public string CAMDescriptorForSelected
        {
            get
            {
                var l = SelectedLibraryEntry;
                if (l == null)
                    return null;
                var t = SelectedType;
                var s = SelectedSubtype;
                // Joins entry, type and subtype keywords with " : ". For example, "LibA : T1 :
                // S2".
                string ret = l.Keyword;
                // The root keyword from the XML file replaces the entry keyword when the setting
                // is on and the value is present.
                if (Config.ApplicationSettings.ImplantLibraryEntryDescriptorUseRootKeywordFromXMLFile == true && !string.IsNullOrEmpty(l.RootKeywordFromXMLFilePublic))
                {
                    ret = l.RootKeywordFromXMLFilePublic;
                }
                // With no keyword, the support filename names the entry.
                if (ret == null)
                    ret = l.SupportFilename;
                if (t != null)
                {
                    ret = ret + " : " + t.Keyword;
                }
                if (s != null)
                {
                    ret = ret + " : " + s.Keyword;
                }
                return ret;
            }
        }
        public string DisplayInformationDescriptorForSelected
        {
            get
            {
                var l = SelectedLibraryEntry;
                if (l == null)
                    return null;
                var t = SelectedType;
                var s = SelectedSubtype;
                // Builds "Display(Keyword)" for each level joined by " : ". For example, "Lib(A) :
                // Type(T1)". A missing display text leaves just "(Keyword)".
                string ret = (l.DisplayInformation == null ? "" : l.DisplayInformation) + "(" + l.Keyword + ")";
                if (ret == null)
                    ret = l.SupportFilename;
                if (t != null)
                {
                    ret = ret + " : " + (t.DisplayInformation == null ? "" : t.DisplayInformation) + "(" + t.Keyword + ")";
                }
                if (s != null)
                {
                    ret = ret + " : " + (s.DisplayInformation == null ? "" : s.DisplayInformation) + "(" + s.Keyword + ")";
                }
                return ret;
            }
        }
        public string DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(string sep = " : ")
        {
            var l = SelectedLibraryEntry;
            if (l == null)
                return null;
            var t = SelectedType;
            var s = SelectedSubtype;
            // Without keywords, each level shows its display text, otherwise its keyword. The
            // entry falls back to the support filename, lower levels to "".
            string ret = (l.DisplayInformation == null ? (l.Keyword == null ? l.SupportFilename : l.Keyword) : l.DisplayInformation);
            if (t != null)
            {
                ret = ret + sep + (t.DisplayInformation == null ? (t.Keyword == null ? "" : t.Keyword) : t.DisplayInformation);
            }
            if (s != null)
            {
                ret = ret + sep + (s.DisplayInformation == null ? (s.Keyword == null ? "" : s.Keyword) : s.DisplayInformation);
            }
            return ret;
        }
        public string DisplayInformationDescriptorForSelectedWithoutKeywords => DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(":");
        public string DisplayInformationDescriptorForSelectedWithoutKeywordsWithLineBreak => DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(Environment.NewLine);
        public bool ConfigurationEquals(ImplantConfig configToCompare)
        {
            return ConfigurationEquals(configToCompare, true);
        }
        public bool ConfigurationEquals(ImplantConfig configToCompare, bool alsoCheckSignature)
        {
            // Any missing entry makes the comparison false, even between two unselected configs.
            if (SelectedLibraryEntry == null || configToCompare == null || configToCompare.SelectedLibraryEntry == null)
                return false;
            // Entries with different keywords still match when both have non-empty root keywords
            // from the XML and these are equal. If either root keyword is missing, different
            // keywords mean no match.
            if (SelectedLibraryEntry.Keyword != configToCompare.SelectedLibraryEntry.Keyword)
            {
                if (!string.IsNullOrEmpty(SelectedLibraryEntry.RootKeywordFromXMLFilePublic) && !string.IsNullOrEmpty(configToCompare.SelectedLibraryEntry.RootKeywordFromXMLFilePublic))
                {
                    if (SelectedLibraryEntry.RootKeywordFromXMLFilePublic != configToCompare.SelectedLibraryEntry.RootKeywordFromXMLFilePublic)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
           }
            // Type and subtype must be both null or both present with equal keywords.
            if ((SelectedType == null && configToCompare.SelectedType != null) || (SelectedType != null && configToCompare.SelectedType == null))
            {
                return false;
            }
            if (SelectedType != null && configToCompare.SelectedType != null)
            {
                if (SelectedType.Keyword != configToCompare.SelectedType.Keyword)
                {
                    return false;
                }
            }
            if ((SelectedSubtype == null && configToCompare.SelectedSubtype != null) || (SelectedSubtype != null && configToCompare.SelectedSubtype == null))
            {
                return false;
            }
            if (SelectedSubtype != null && configToCompare.SelectedSubtype != null)
            {
                if (SelectedSubtype.Keyword != configToCompare.SelectedSubtype.Keyword)
                {
                    return false;
                }
            }
            // The signatures must be of the same concrete type. Version 1 signatures are compared
            // through ImplantHelper.UseConfiguration results, and other versions byte by byte
            // through CreateHash.
            if (alsoCheckSignature)
            {
                var sig1 = SelectedLibraryEntry.RequiredInfoSignature;
                var sig2 = configToCompare.SelectedLibraryEntry.RequiredInfoSignature;
                if (sig1.GetType() != sig2.GetType())
                {
                    return false;
                }
                if (sig1 is InfoSignatureV1)
                {
                    var parseHash1 = ImplantHelper.UseConfiguration(SelectedLibraryEntry);
                    var parseHash2 = ImplantHelper.UseConfiguration(configToCompare.SelectedLibraryEntry);
                    if (parseHash1 != parseHash2)
                    {
                        return false;
                    }
                }
                else if (sig1.CreateHash().SequenceEqual(sig2.CreateHash()) == false)
                {
                    return false;
                }
            }

            return true;
        }
        public Matrix4 GetMeshTransformationMatrixToCompatibleConfig(ImplantConfig compatibleConfig)
        {
            return ImplantLibraryReferenceCoordinateSystem.GetMeshTransformationMatrixFromAnImplantConfigToACompatibleConfig(this, compatibleConfig);
        }
        /// <summary>
        /// Null when no entry is selected or it is not an implant library. Otherwise true only when
        /// the entry declares a minimum engine build that is at least the constant below.
        /// </summary>
        public bool? IsImplantForImplantPlanningFilenameWithRelaxedRequirements()
        {
            if (SelectedLibraryEntry == null)
                return null;
            if (SelectedLibraryEntry.LibraryType != ImplantLibraryType.Implant)
                return null;
            return SelectedLibraryEntry.SoftwareVersionConstraintSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildIntervalSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuildSpecified
                && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuild >= MinEngineBuildForImplantForImplantPlanningFilenameWithRelaxedRequirements;
        }
        public const int MinEngineBuildForImplantForImplantPlanningFilenameWithRelaxedRequirements = 6389;
        /// <summary>
        /// Same structure as the method above, compared against its own minimum engine build
        /// constant.
        /// </summary>
        public bool? IsImplantForImplantPlanningLibraryWithoutImplantPlatformDiameterRequirement()
        {
            if (SelectedLibraryEntry == null)
                return null;
            if (SelectedLibraryEntry.LibraryType != ImplantLibraryType.Implant)
                return null;
            return SelectedLibraryEntry.SoftwareVersionConstraintSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildIntervalSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuildSpecified
                && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuild >= MinEngineBuildForImplantForImplantPlanningLibraryWithoutImplantPlatformDiameter;
        }
        public const int MinEngineBuildForImplantForImplantPlanningLibraryWithoutImplantPlatformDiameter = 7453;

        /// <summary>
        /// Produces debugging XML of the current selection. The simple form, which is also forced
        /// whenever Viewer.CustomerID is not 0, serializes the library entry, prunes the other
        /// types and subtypes and prepends the engine build as a comment. The other form lists
        /// every Selected* property by reflection.
        /// </summary>
        public string GetSelectedValuesAsXmlForDebugging(bool simpleOutput=true)
        {
            if(simpleOutput || Viewer.CustomerID != 0)
            {
                using (var ms = new MemoryStream())
                {
                    SelectedLibraryEntry.SerializeObjectToXml(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    var doc = XDocument.Load(ms);
                    // Removes every type and subtype element whose Keyword differs from the
                    // selected one. With no type selected the comparison is with "", so every type
                    // with a non-empty keyword is removed.
                    doc.XPathSelectElements(string.Format("/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig[Keyword!=\"{0}\"] | /ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/SubtypeConfig/ImplantSubtypeConfig[Keyword!=\"{1}\"]", SelectedType != null ? SelectedType.Keyword : "", SelectedSubtype != null ? SelectedSubtype.Keyword : "")).Remove();
                    doc.AddFirst(new XComment(ErrorReporting.GetMetaData("EngineBuildString")));
                    return doc.ToString();
                }
            } 
            else
            {
                StringBuilder ret = new StringBuilder();
                string outputTag = "ImplantConfigSelectedValuesForDebuggingOnly";

                ret.AppendLine("<" + outputTag + ">");

                ret.Append("<DentalCADAppEngineBuildString>");
                ret.Append(ErrorReporting.GetMetaData("EngineBuildString"));
                ret.AppendLine("</DentalCADAppEngineBuildString>");
                // Properties whose name starts or ends with "Selected" are written as elements.
                // The selection levels are written as their keywords only.
                foreach (var prop in GetType().GetProperties())
                {
                    var name = prop.Name;
                    if (name.StartsWith("Selected") || name.EndsWith("Selected"))
                    {
                        if (name == "SelectedSubtype")
                        {
                            ret.Append("<" + name + ">");
                            ret.Append(SelectedSubtype != null ? SelectedSubtype.Keyword : "null");
                            ret.AppendLine("</" + name + ">");
                            continue;
                        }
                        else if (name == "SelectedType")
                        {
                            ret.Append("<" + name + ">");
                            ret.Append(SelectedType != null ? SelectedType.Keyword : "null");
                            ret.AppendLine("</" + name + ">");
                            continue;
                        }
                        else if (name == "SelectedLibraryEntry")
                        {
                            ret.Append("<" + name + ">");
                            ret.Append(SelectedLibraryEntry != null ? SelectedLibraryEntry.Keyword : "null");
                            ret.AppendLine("</" + name + ">");
                            continue;
                        }
                        else if (name == "SelectedSubTypeOrTypeOrLibraryEntry")
                        {
                            // Skipped because it repeats the most specific level already written.
                            continue;
                        }

                        var type = prop.PropertyType;
                        ret.Append("<" + name + ">");
                        try
                        {
                            // Indexed properties cannot be read without arguments and are marked
                            // as skipped.
                            if (prop.GetIndexParameters().Length == 0)
                            {
                                var value = prop.GetValue(this);
                                if (value == null)
                                    continue;
                                ret.Append(XmlHelper.SerializeToPlainXmlStringWithoutAnyHeader(value));
                            }
                            else
                            {
                                ret.Append("SKIPPED BECAUSE ITS A LIST CURRENTLY NOT SUPPORTED");
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            // A getter that throws, for example because SelectedLibraryEntry is
                            // null, writes the exception message as the element's content.
                            ret.Append(e.Message.ToString());
                        }
                        ret.AppendLine("</" + name + ">");
                    }
                }
                ret.AppendLine("</" + outputTag + ">");
                return ret.ToString();
            }
        }
        public static string GetCorrespondingFieldNameInIImplantLibraryEntry(string implantConfigPropertyName)
        {
            // Accepts only existing public ImplantConfig property names of at least eight
            // characters that begin with "Selected".
            if (string.IsNullOrWhiteSpace(implantConfigPropertyName)
                || typeof(ImplantConfig).GetProperty(implantConfigPropertyName) == null
                || implantConfigPropertyName.Length < 8
                || !string.Equals(implantConfigPropertyName.Substring(0, 8), "Selected"))
                return null;
            // Strips the prefix and looks for a public field of that name on IImplantLibraryEntry.
            // For example, "SelectedImplantFilename" looks up "ImplantFilename" and returns null
            // if there is no such field.
            var typetest = implantConfigPropertyName.Substring(8);
            var test = typeof(IImplantLibraryEntry).GetField(typetest);
            return test?.Name;
        }

        public bool IsValidStockAbutmentWithSupport()
        {
            return IsValid && SelectedLibraryEntry.LibraryType == ImplantLibraryType.StockAbutment
                           && !string.IsNullOrWhiteSpace(SelectedStockAbutmentSupportFileName);
        }

        /// <summary>
        /// The signature members all delegate to the selected library entry and need one to be set.
        /// </summary>
        public IInfoSignature RequiredInfoSignature => SelectedLibraryEntry.RequiredInfoSignature;
        public IInfoSignature RequiredInfoSignatureCached => RequiredInfoSignature;
        public IInfoSignature InfoSignatureByVersion(uint version) => SelectedLibraryEntry.InfoSignatureByVersion(version);
        public IInfoSignature InfoSignatureByType(Type type) => SelectedLibraryEntry.InfoSignatureByType(type);
        /// <summary>
        /// Yields one signature per known signature type, in the descending version order of
        /// AllSignatureVersionsOrderedDescending.
        /// </summary>
        public IEnumerable<IInfoSignature> InfoSignatures => InfoSignatureBase.AllSignatureVersionsOrderedDescending.Select((sig) => InfoSignatureByType(sig));

        /// <summary>
        /// Cascades the part-info key using the Specified flag at each level, falling back to
        /// LibraryPartInfo.DefaultPartInfoPublicKey.
        /// </summary>
        public IPartInfoKeyValue SelectedPartInfoPublicKey
        {
            get
            {
                if (SelectedSubtype is { PartInfoKeyInfoSpecified: true } subtype)
                    return subtype.PartInfoKeyInfo;
                if (SelectedType is { PartInfoKeyInfoSpecified: true } type)
                    return type.PartInfoKeyInfo;
                if (SelectedLibraryEntry is { PartInfoKeyInfoSpecified: true } entry)
                    return entry.PartInfoKeyInfo;
                return new PartInfoKeyValue(LibraryPartInfo.DefaultPartInfoPublicKey);
            }
        }

        public bool IsSignedConfig => ImplantLibrary.IsSigned(SelectedLibraryEntry);
        public bool IsSignedConfigWhenIgnoringSoftwareVersionConstraint => ImplantLibrary.IsSigned(SelectedLibraryEntry, ignoreSoftwareVersionConstraintForValidityTest: true);

        /// <summary>
        /// Requires a selected entry and a structurally consistent selection.
        /// </summary>
        public bool IsValid => SelectedLibraryEntry != null && SelectedSubTypeOrTypeOrLibraryEntry != null && IsSelectionValid();

        public const string CacheFilePrefixForDentalCAD = "implantLibraryCache";
        public const string CacheFilePrefixForImplantPlanning = "implantLibraryCache2";
        public const string CacheFilePrefixForAnchorPins = "implantLibraryCacheFixation";
        /// <summary>
        /// The cache prefix depends on which library root contains the entry directory. Surgical
        /// guide folders, only when set and different from LibDir, get the fixation prefix. LibDir2
        /// gets the planning prefix. Everything else gets the default.
        /// </summary>
        public string CacheFilePrefix
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Config.ApplicationSettings.SurgicalGuideLibDir) == false
                    && Config.ApplicationSettings.SurgicalGuideLibDir != ImplantLibrary.LibDir
                    && SelectedLibraryEntry.FullDirectoryName.StartsWith(Config.ApplicationSettings.SurgicalGuideLibDir))
                {
                    return CacheFilePrefixForAnchorPins;
                }
                else if (string.IsNullOrWhiteSpace(ImplantLibrary.LibDir2) == false && SelectedLibraryEntry.FullDirectoryName.StartsWith(ImplantLibrary.LibDir2))
                {
                    return CacheFilePrefixForImplantPlanning;
                }
                else
                {
                    return CacheFilePrefixForDentalCAD;
                }
            }
        }

        /// <summary>
        /// Verifies once per library entry that the fast-start cache still matches the files on
        /// disk. On mismatch, it may delete the cache and trigger a background reload. It then
        /// throws CacheInvalidException, carrying a config rebuilt from config.xml when that file
        /// can be read.
        /// </summary>
        public void CheckCacheIsValid()
        {
            // Entries freshly reloaded from file or already verified skip the check, so it runs at
            // most once per entry object.
            if (!SelectedLibraryEntry.WasReloadedFromFile && !SelectedLibraryEntry.CacheVerified)
            {
                if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
                {
                    // Verification runs only when the cache is enabled and at least one of the
                    // settings that skip scanning for changed config files or folders is on.
                    if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles
                        || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
                    {
                        // The cache file name combines the prefix with the application directory
                        // hash, so each library root and installation has its own cache.
                        string cacheFile = Path.Combine(Config.ApplicationSettings.FileCacheDirectory, $"{CacheFilePrefix}-{Config.ApplicationSettings.AppDirHashMD5}.cache");
                        // Only files with these name endings are part of the integrity check.
                        // config.xml is always included, and part info and pictures are added by
                        // setting.
                        var whiteListExtensions = new System.Collections.Generic.List<string> { "\\config.xml" };
                        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
                        {
                            whiteListExtensions.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
                        }
                        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPictures)
                        {
                            whiteListExtensions.AddRange(ExtensionManager.GetExtensionsForPictures());
                        }
                        // A vanished library folder invalidates the cache before any integrity
                        // check.
                        if (!Directory.Exists(SelectedLibraryEntry.FullDirectoryName))
                        {
                            if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDeleteCacheWhenOnCheckValidFailed)
                            {
                                if (!string.IsNullOrEmpty(cacheFile) && File.Exists(cacheFile))
                                {
                                    try
                                    {
                                        File.Delete(cacheFile);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            // An optional background refresh is started before throwing, so the
                            // cache can be rebuilt for the next start.
                            if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartUpdateCacheInBackground)
                            {
                                ImplantLibrary.CheckCachesAndReloadIfNecesarry(true);
                            }
                            // Thrown without a replacement config, because there is no folder to
                            // reload from.
                            throw new FileUtils.CacheInvalidException();
                        }
                        // Compares the subfolder's current whitelisted files against the cache
                        // file.
                        bool valid = FileUtils.FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolder(
                            SelectedLibraryEntry.FullDirectoryName, cacheFile, whiteListExtensions.ToArray(), 0, null);
                        if (!valid)
                        {
                            if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDeleteCacheWhenOnCheckValidFailed)
                            {
                                if (!string.IsNullOrEmpty(cacheFile) && File.Exists(cacheFile))
                                {
                                    try
                                    {
                                        File.Delete(cacheFile);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartUpdateCacheInBackground)
                            {
                                ImplantLibrary.CheckCachesAndReloadIfNecesarry(true);
                            }
                            // The entry is reloaded from config.xml in its folder. If that fails,
                            // the exception carries no replacement.
                            ImplantLibraryEntry newConfig = ImplantLibrary.LoadConfigFile(SelectedLibraryEntry.FullDirectoryName + "\\config.xml");
                            if (newConfig == null)
                            {
                                throw new FileUtils.CacheInvalidException();
                            }
                            // The reloaded entry is named like a folder-loaded entry: the folder
                            // name becomes the keyword (and the display text if none is given),
                            // and the XML keyword is kept as the root keyword.
                            var dir = new System.IO.DirectoryInfo(SelectedLibraryEntry.FullDirectoryName);
                            if (newConfig.DisplayInformation == null || newConfig.DisplayInformation == "")
                            {
                                newConfig.DisplayInformation = dir.Name;
                            }
                            newConfig.RootKeywordFromXMLFilePublic = newConfig.Keyword;
                            newConfig.Keyword = dir.Name;
                            newConfig.WasReloadedFromFile = true;
                            // The old entry is kept on the new one, and the new entry is marked
                            // verified so that it is not checked again.
                            newConfig.WasReloadedFromFile_EntryBeforeReload = SelectedLibraryEntry;
                            newConfig.CacheVerified = true;
                            // Clone copies the warning state, but assigning SelectedLibraryEntry
                            // on the clone resets it, so the replacement starts unwarned and
                            // signed.
                            var newConfigWithSelectTransfered = Clone();
                            newConfigWithSelectTransfered.SelectedLibraryEntry = newConfig;
                            // Type and subtype are transferred by keyword. A missing match leaves
                            // the level null on the replacement.
                            newConfigWithSelectTransfered.SelectedType = newConfig.Childs.Where((ile) => SelectedType != null && ile.Keyword == SelectedType.Keyword).FirstOrDefault() as ImplantTypeConfig;
                            if (newConfigWithSelectTransfered.SelectedType != null)
                                newConfigWithSelectTransfered.SelectedSubtype = newConfigWithSelectTransfered.SelectedType.Childs.Where((ile) => SelectedSubtype != null && ile.Keyword == SelectedSubtype.Keyword).FirstOrDefault() as ImplantSubtypeConfig;
                            else
                                newConfigWithSelectTransfered.SelectedSubtype = null;
                            throw new FileUtils.CacheInvalidException(newConfigWithSelectTransfered);
                        }
                        // Reached only when the integrity check passed. Later loads from this
                        // entry skip the check.
                        SelectedLibraryEntry.CacheVerified = true;
                    }
                }
            }
        }

        /// <summary>
        /// Receives the library entry's DRMName and the full mesh path, and returns the certificate
        /// string. A null or empty result reports the library as locked.
        /// </summary>
        public delegate string FindMeshCertificateDelegate(string libname, string fname);
    }
}
