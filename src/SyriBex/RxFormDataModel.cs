/*
 * Wraps one RxForm prescription and offers ways to fill it: import from a JSON file or stream,
 * copy field values from another form, and derive per-tooth entries from a jaw's construction
 * parameters and from project-file treatment data. The imports replace the whole RxForm.
 * OverwriteFormByValueCompletely, AddConstructionParamData and AddProjectFileData change the
 * existing object in place, so anyone holding a reference to it sees the changes.
 * AddProjectFileData only touches teeth already present, so it does something only after the tooth
 * dictionaries are filled, for example by AddConstructionParamData.
 */
using DentalConfig.JsonSerialization;
using DentalConfig.RxForm;
using DentalConfig.RxForm.JsonSerialization;
using DentalConfig.Settings;
using EvreNor.SyriBex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace EvreNor.SyriBex;

[Serializable]
public class RxFormDataModel
{
    private RxForm _rxForm;
    public RxForm RxForm
    {
        get { return _rxForm; }
        set { _rxForm = value; }
    }

    /// <summary>
    /// Starts from a new empty form, so the in-place methods have an object to write into.
    /// </summary>
    public RxFormDataModel()
    {
        RxForm = new RxForm();
    }

    /// <summary>
    /// Keeps the given form by reference, so later in-place edits on this model change that same
    /// object.
    /// </summary>
    public RxFormDataModel(RxForm rxForm)
    {
        RxForm = rxForm;
    }

    /// <summary>
    /// Replaces a form that is missing after deserialization with an empty one, so members that
    /// read RxForm.BelriRexRx do not start from null.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
        if (RxForm == null!)
        {
            RxForm = new RxForm();
        }
    }

    /// <summary>
    /// Reads the file through the JSON serializer and replaces RxForm with a new form. Each section
    /// of the JSON root is converted into its model type, and the old form object is dropped, not
    /// updated. Created is not set here.
    /// </summary>
    public void Import(string filePath)
    {
        RxFormRoot jsonRxFormRoot = OrthoRxFormJsonSerializer.Import(filePath);
        RxForm = new RxForm()
        {
            BelriRexRx = new BelriRexRx()
            {
                Version = jsonRxFormRoot.BelriRexRx.Version,
                General = new RxGeneral(jsonRxFormRoot.BelriRexRx.General),
                Doctor = new Doctor(jsonRxFormRoot.BelriRexRx.Doctor),
                Lab = new Lab(jsonRxFormRoot.BelriRexRx.Lab),
                Patient = new Patient(jsonRxFormRoot.BelriRexRx.Patient),
                Jaw = new RxJaw(jsonRxFormRoot.BelriRexRx.Jaw),
                AdditionalData = new Dictionary<string, object>(),
            },
        };
        // Top-level extra entries are unwrapped with GetObject into the fresh empty dictionary, so
        // only values from the JSON remain.
        foreach (var additionalDataItem in jsonRxFormRoot.BelriRexRx.AdditionalData)
        {
            RxForm.BelriRexRx.AdditionalData.Add(additionalDataItem.Key, additionalDataItem.Value.GetObject());
        }
    }

    /// <summary>
    /// Same as the file overload but reads from an in-memory stream. The bodies differ only in the
    /// source passed to the serializer, so a change to one must be mirrored in the other and in
    /// ImportFromJson.
    /// </summary>
    public void Import(MemoryStream stream)
    {
        RxFormRoot jsonRxFormRoot = OrthoRxFormJsonSerializer.Import(stream);
        RxForm = new RxForm()
        {
            BelriRexRx = new BelriRexRx()
            {
                Version = jsonRxFormRoot.BelriRexRx.Version,
                General = new RxGeneral(jsonRxFormRoot.BelriRexRx.General),
                Doctor = new Doctor(jsonRxFormRoot.BelriRexRx.Doctor),
                Lab = new Lab(jsonRxFormRoot.BelriRexRx.Lab),
                Patient = new Patient(jsonRxFormRoot.BelriRexRx.Patient),
                Jaw = new RxJaw(jsonRxFormRoot.BelriRexRx.Jaw),
                AdditionalData = new Dictionary<string, object>(),
            },
        };
        foreach (var additionalDataItem in jsonRxFormRoot.BelriRexRx.AdditionalData)
        {
            RxForm.BelriRexRx.AdditionalData.Add(additionalDataItem.Key, additionalDataItem.Value.GetObject());
        }
    }

    /// <summary>
    /// Returns a new form whose sections are rebuilt through their copy constructors and whose
    /// top-level extra data sits in a new dictionary. The dictionary's values are still shared with
    /// the current form. Unlike the imports, Created is carried over, and RxForm itself is left
    /// unchanged.
    /// </summary>
    public RxForm DeepCopy()
    {
        return new RxForm()
        {
            BelriRexRx = new BelriRexRx()
            {
                Version = RxForm.BelriRexRx.Version,
                Created = RxForm.BelriRexRx.Created,
                General = new RxGeneral(RxForm.BelriRexRx.General),
                Doctor = new Doctor(RxForm.BelriRexRx.Doctor),
                Lab = new Lab(RxForm.BelriRexRx.Lab),
                Patient = new Patient(RxForm.BelriRexRx.Patient),
                Jaw = new RxJaw(RxForm.BelriRexRx.Jaw),
                AdditionalData = new Dictionary<string, object>(RxForm.BelriRexRx.AdditionalData),
            },
        };
    }

    /// <summary>
    /// Copies the values of formData into the existing form section by section instead of replacing
    /// it, so anyone holding this RxForm sees the update. Each extra-data dictionary is cleared and
    /// refilled, so keys missing from formData are removed.
    /// </summary>
    public void OverwriteFormByValueCompletely(RxForm formData)
    {
        RxForm.BelriRexRx.Jaw.AdditionalData.Clear();
        foreach (var additionalData in formData.BelriRexRx.Jaw.AdditionalData)
        {
            RxForm.BelriRexRx.Jaw.AdditionalData.Add(additionalData.Key, additionalData.Value);
        }
        //Handle upper jaw data
        foreach (var toothEntry in formData.BelriRexRx.Jaw.Upper)
        {
            // Teeth flagged as UI-only are skipped: they are neither added nor updated, and a
            // matching tooth already in the target keeps its earlier values.
            if (toothEntry.Value.ExistsOnlyForUi) continue;

            // A tooth number not yet present gets a fresh RxTooth, which is then filled field by
            // field. Teeth present in this form but absent from formData stay, so the upper
            // dictionary is merged rather than replaced.
            if (!RxForm.BelriRexRx.Jaw.Upper.ContainsKey(toothEntry.Key))
            {
                RxForm.BelriRexRx.Jaw.Upper.Add(toothEntry.Key, new RxTooth());
            }
            // Gap settings are copied member by member, so the target tooth keeps its own settings
            // object instead of taking the source's.
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].GapModeSettings.GapSize = toothEntry.Value.GapModeSettings.GapSize;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].GapModeSettings.SelectedMode = toothEntry.Value.GapModeSettings.SelectedMode;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].GapModeSettings.IsGapSizeSetByUser = toothEntry.Value.GapModeSettings.IsGapSizeSetByUser;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].Attachment = toothEntry.Value.Attachment;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].Unmovable = toothEntry.Value.Unmovable;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].ToothIntegrity = toothEntry.Value.ToothIntegrity;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].Crown = toothEntry.Value.Crown;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].Veneer = toothEntry.Value.Veneer;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].Extracted = toothEntry.Value.Extracted;
            RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].AdditionalData.Clear();
            foreach (var toothAdditionalData in toothEntry.Value.AdditionalData)
            {
                RxForm.BelriRexRx.Jaw.Upper[toothEntry.Key].AdditionalData.Add(toothAdditionalData.Key, toothAdditionalData.Value);
            }
        }
        //Handle lower jaw data
        foreach (var toothEntry in formData.BelriRexRx.Jaw.Lower)
        {
            // The lower jaw follows the same merge rules as the upper: UI-only entries are
            // skipped, missing numbers are added, and existing ones not in formData stay.
            if (toothEntry.Value.ExistsOnlyForUi) continue;

            if (!RxForm.BelriRexRx.Jaw.Lower.ContainsKey(toothEntry.Key))
            {
                RxForm.BelriRexRx.Jaw.Lower.Add(toothEntry.Key, new RxTooth());
            }
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].GapModeSettings.GapSize = toothEntry.Value.GapModeSettings.GapSize;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].GapModeSettings.SelectedMode = toothEntry.Value.GapModeSettings.SelectedMode;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].GapModeSettings.IsGapSizeSetByUser = toothEntry.Value.GapModeSettings.IsGapSizeSetByUser;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].Attachment = toothEntry.Value.Attachment;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].Unmovable = toothEntry.Value.Unmovable;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].ToothIntegrity = toothEntry.Value.ToothIntegrity;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].Crown = toothEntry.Value.Crown;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].Veneer = toothEntry.Value.Veneer;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].Extracted = toothEntry.Value.Extracted;
            RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].AdditionalData.Clear();
            foreach (var toothAdditionalData in toothEntry.Value.AdditionalData)
            {
                RxForm.BelriRexRx.Jaw.Lower[toothEntry.Key].AdditionalData.Add(toothAdditionalData.Key, toothAdditionalData.Value);
            }
        }
        //Handle general data
        RxForm.BelriRexRx.General.Arch = formData.BelriRexRx.General.Arch;
        // From here on the sections are overwritten field by field with no skipping, so null or
        // empty values in formData also replace existing ones.
        RxForm.BelriRexRx.General.ClientName = formData.BelriRexRx.General.ClientName;
        RxForm.BelriRexRx.General.Notes = formData.BelriRexRx.General.Notes;
        RxForm.BelriRexRx.General.PatientName = formData.BelriRexRx.General.PatientName;
        RxForm.BelriRexRx.General.Photo = formData.BelriRexRx.General.Photo;
        RxForm.BelriRexRx.General.PlannedRestorativeMaterial = formData.BelriRexRx.General.PlannedRestorativeMaterial;
        RxForm.BelriRexRx.General.Report = formData.BelriRexRx.General.Report;
        RxForm.BelriRexRx.General.ScanId = formData.BelriRexRx.General.ScanId;
        RxForm.BelriRexRx.General.ToothShade = formData.BelriRexRx.General.ToothShade;
        RxForm.BelriRexRx.General.Video = formData.BelriRexRx.General.Video;
        RxForm.BelriRexRx.General.AlignmentEngine = formData.BelriRexRx.General.AlignmentEngine;
        RxForm.BelriRexRx.General.AdditionalData.Clear();
        foreach (var generalAdditionalData in formData.BelriRexRx.General.AdditionalData)
        {
            RxForm.BelriRexRx.General.AdditionalData.Add(generalAdditionalData.Key, generalAdditionalData.Value);
        }
        // Doctor, lab and patient follow the same pattern: the listed fields are assigned, then
        // the section's extra data is cleared and refilled.
        RxForm.BelriRexRx.Doctor.ClinicAddress = formData.BelriRexRx.Doctor.ClinicAddress;
        RxForm.BelriRexRx.Doctor.ClinicalId = formData.BelriRexRx.Doctor.ClinicalId;
        RxForm.BelriRexRx.Doctor.CompanyName = formData.BelriRexRx.Doctor.CompanyName;
        RxForm.BelriRexRx.Doctor.DoctorId = formData.BelriRexRx.Doctor.DoctorId;
        RxForm.BelriRexRx.Doctor.FirstName = formData.BelriRexRx.Doctor.FirstName;
        RxForm.BelriRexRx.Doctor.BrivinorDoctorId = formData.BelriRexRx.Doctor.BrivinorDoctorId;
        RxForm.BelriRexRx.Doctor.LastName = formData.BelriRexRx.Doctor.LastName;
        RxForm.BelriRexRx.Doctor.Phone = formData.BelriRexRx.Doctor.Phone;
        RxForm.BelriRexRx.Doctor.AdditionalData.Clear();
        foreach (var doctorAdditionalData in formData.BelriRexRx.Doctor.AdditionalData)
        {
            RxForm.BelriRexRx.Doctor.AdditionalData.Add(doctorAdditionalData.Key, doctorAdditionalData.Value);
        }
        RxForm.BelriRexRx.Lab.Phone = formData.BelriRexRx.Lab.Phone;
        RxForm.BelriRexRx.Lab.Address = formData.BelriRexRx.Lab.Address;
        RxForm.BelriRexRx.Lab.WelnodorUser = formData.BelriRexRx.Lab.WelnodorUser;
        RxForm.BelriRexRx.Lab.FirstName = formData.BelriRexRx.Lab.FirstName;
        RxForm.BelriRexRx.Lab.BrivinorLabUserId = formData.BelriRexRx.Lab.BrivinorLabUserId;
        RxForm.BelriRexRx.Lab.LastName = formData.BelriRexRx.Lab.LastName;
        RxForm.BelriRexRx.Lab.LaboratoryName = formData.BelriRexRx.Lab.LaboratoryName;
        RxForm.BelriRexRx.Lab.UserId = formData.BelriRexRx.Lab.UserId;
        RxForm.BelriRexRx.Lab.AdditionalData.Clear();
        foreach (var labAdditionalData in formData.BelriRexRx.Lab.AdditionalData)
        {
            RxForm.BelriRexRx.Lab.AdditionalData.Add(labAdditionalData.Key, labAdditionalData.Value);
        }
        RxForm.BelriRexRx.Patient.Gender = formData.BelriRexRx.Patient.Gender;
        RxForm.BelriRexRx.Patient.DateOfBirth = formData.BelriRexRx.Patient.DateOfBirth;
        RxForm.BelriRexRx.Patient.FirstName = formData.BelriRexRx.Patient.FirstName;
        RxForm.BelriRexRx.Patient.LastName = formData.BelriRexRx.Patient.LastName;
        RxForm.BelriRexRx.Patient.AdditionalData.Clear();
        foreach (var patientAdditionalData in formData.BelriRexRx.Patient.AdditionalData)
        {
            RxForm.BelriRexRx.Patient.AdditionalData.Add(patientAdditionalData.Key, patientAdditionalData.Value);
        }
        // Version and Created are overwritten too, so after this call the form carries formData's
        // creation value.
        RxForm.BelriRexRx.Version = formData.BelriRexRx.Version;
        RxForm.BelriRexRx.Created = formData.BelriRexRx.Created;
        RxForm.BelriRexRx.AdditionalData.Clear();
        foreach (var rxAdditionalData in formData.BelriRexRx.AdditionalData)
        {
            RxForm.BelriRexRx.AdditionalData.Add(rxAdditionalData.Key, rxAdditionalData.Value);
        }
    }

    /// <summary>
    /// Static variant of the file import that builds the form the same way as Import but returns it
    /// without touching any model instance.
    /// </summary>
    public static RxForm ImportFromJson(string filePath)
    {
        RxFormRoot jsonRxFormRoot = OrthoRxFormJsonSerializer.Import(filePath);
        RxForm rxForm = new RxForm()
        {
            BelriRexRx = new BelriRexRx()
            {
                Version = jsonRxFormRoot.BelriRexRx.Version,
                General = new RxGeneral(jsonRxFormRoot.BelriRexRx.General),
                Doctor = new Doctor(jsonRxFormRoot.BelriRexRx.Doctor),
                Lab = new Lab(jsonRxFormRoot.BelriRexRx.Lab),
                Patient = new Patient(jsonRxFormRoot.BelriRexRx.Patient),
                Jaw = new RxJaw(jsonRxFormRoot.BelriRexRx.Jaw),
                AdditionalData = new Dictionary<string, object>(),
            },
        };
        foreach (var additionalDataItem in jsonRxFormRoot.BelriRexRx.AdditionalData)
        {
            rxForm.BelriRexRx.AdditionalData.Add(additionalDataItem.Key, additionalDataItem.Value.GetObject());
        }
        return rxForm;
    }
        
    /// <summary>
    /// Builds an RxTooth for each tooth of the jaw from its construction parameters and stores it
    /// under the tooth number, replacing any existing entry and with it any Crown or Veneer set
    /// earlier. A tooth whose number is neither upper nor lower is not stored.
    /// </summary>
    public void AddConstructionParamData(IJaw jaw)
    {
        foreach (var tooth in jaw.Teeth)
        {
            // Each flag is true only when its parameter equals one specific value, and the given
            // default applies when the parameter is absent. For example, a tooth with no move-mode
            // parameter reads MovableByDefault, so Unmovable is false. Reconstruction types other
            // than the five listed map to Residual, the same as a healthy tooth.
            var rxTooth = new RxTooth
            {
                Extracted = tooth.GetConstructionParamAsEnum(ConstructionParam.ToothAlignmentSimulateExtraction,
                    ToothAlignmentSimulateExtraction.Default) ==
                ToothAlignmentSimulateExtraction.ExtractToothDuringTreatment,
                Attachment =
                    tooth.GetConstructionParamAsEnum(ConstructionParam.ToothAlignmentAttachmentRestrictionMode,
                        ToothAlignmentAttachmentRestrictionMode.Default) ==
                    ToothAlignmentAttachmentRestrictionMode.Restriction,
                Unmovable = tooth.GetConstructionParamAsEnum(ConstructionParam.OrthoMoveableToothMode,
                    OrthoMoveableToothMode.MovableByDefault) ==
                    OrthoMoveableToothMode.NotMovableByDefault,
                ToothIntegrity = tooth.ReconstructionType switch
                {
                    ReconstructionType.HealthyTooth => ToothIntegrity.Residual,
                    ReconstructionType.SmilePlanningTooth => ToothIntegrity.RestorativePlanned,
                    ReconstructionType.PreviouslyReconstructedTooth => ToothIntegrity.PreviouslyReconstructed,
                    ReconstructionType.MissingTooth => ToothIntegrity.MissingOmit,
                    ReconstructionType.SmilePlanningPontic => ToothIntegrity.ReplacementPlanned,
                    _ => ToothIntegrity.Residual,
                },
            };
            // The gap mode comes from the tooth only when its parameter is set and otherwise falls
            // back to UseSystemConfig. Gap size and the user flag stay at the new RxTooth's
            // values.
            rxTooth.GapModeSettings.SelectedMode = tooth.GetConstructionParamAsEnumIfSet<OrthoGapMode>(ConstructionParam.OrthoGapMode) ?? OrthoGapMode.UseSystemConfig;
            if (Tooth.IsUpperNumber(tooth.ToothNumber) == true)
            {
                RxForm.BelriRexRx.Jaw.Upper[tooth.ToothNumber] = rxTooth;
            }
            else if (Tooth.IsLowerNumber(tooth.ToothNumber) == true)
            {
                RxForm.BelriRexRx.Jaw.Lower[tooth.ToothNumber] = rxTooth;
            }
        }

        // The form-wide engine changes only when the most common engine among the teeth is not
        // Unspecified. If three teeth read Unspecified and two name an engine, the form keeps its
        // current AlignmentEngine.
        var selectedEngine = GetSelectedFiposEngineFromToothParameters(jaw);
        if (selectedEngine != ToothAlignmentEngine.Unspecified)
        {
            RxForm.BelriRexRx.General.AlignmentEngine = selectedEngine;
        }
    }

    /// <summary>
    /// Sets Crown and Veneer on teeth that are already in the form and have at least one
    /// reduction-plan flag in the treatment, with a missing flag read as false. Teeth not yet in
    /// the form are not added.
    /// </summary>
    public void AddProjectFileData(ProjectFileXML.Treatment treatment)
    {
        bool ToothHasNoRxPropertiesSet(ProjectFileXML.Tooth tooth)
        {
            return tooth.ToothReductionPlanForCrown == null && 
                   tooth.ToothReductionPlanForVeneer == null;
        }

        foreach (var tooth in treatment.Teeth)
        {
            // A tooth with only one flag set still overwrites both: crown true with veneer unset
            // gives Crown true and Veneer false.
            if (!ToothHasNoRxPropertiesSet(tooth) && TryGetRxTooth(tooth.Number, out var rxTooth))
            {
                rxTooth.Crown = tooth.ToothReductionPlanForCrown ?? false;
                rxTooth.Veneer = tooth.ToothReductionPlanForVeneer ?? false;
            }
        }
    }

    /// <summary>
    /// Reads one tooth's alignment-engine parameter and gives Unspecified when it is absent. It
    /// serves as the grouping key in the jaw overload.
    /// </summary>
    public static ToothAlignmentEngine GetSelectedFiposEngineFromToothParameters(Tooth tooth)
    {
        return tooth.GetConstructionParamAsEnum(ConstructionParam.ToothAlignmentEngineProductType, ToothAlignmentEngine.Unspecified);
    }

    /// <summary>
    /// Picks the engine most common among the distinct teeth that own scan-data parts of the jaw. A
    /// null jaw, or a jaw with no such teeth, gives Unspecified.
    /// </summary>
    public static ToothAlignmentEngine GetSelectedFiposEngineFromToothParameters(IJaw? jaw)
    {
        // Teeth are deduplicated before grouping, so a tooth with several scan parts counts once.
        var selectedEngineConstructionParamData = jaw?.AllPartsOfTypes(ToothPartTypeCollection
                .ScanDataOfJaw)
            .Select(part => part.Tooth)
            .Where(tooth => tooth != null)
            .Distinct()
            .GroupBy(GetSelectedFiposEngineFromToothParameters)
            .Select(group => (Key: group.Key, Count: group.Count())) // Select the most common engine
            .ToList() ?? [];

        if (selectedEngineConstructionParamData.Count == 0)
        {
            return ToothAlignmentEngine.Unspecified;
        }

        // On a tie the later group wins, because the running maximum is kept only when strictly
        // larger: groups A with 2 and B with 2 give B. Groups come in the order each key first
        // appears.
        return selectedEngineConstructionParamData.Aggregate((max, current) => 
            max.Count > current.Count ? max : current)
            .Key;
    }

    /// <summary>
    /// Looks up the form's entry for a tooth number in the upper or lower dictionary. A number
    /// recognised as neither, or not yet stored, returns false with a null tooth.
    /// </summary>
    private bool TryGetRxTooth(int toothNumber, out RxTooth? rxTooth)
    {
        Dictionary<int, RxTooth>? teeth = null;
        if (Tooth.IsUpperNumber(toothNumber) == true) teeth = RxForm.BelriRexRx.Jaw.Upper;
        else if (Tooth.IsLowerNumber(toothNumber) == true) teeth = RxForm.BelriRexRx.Jaw.Lower;

        if (teeth != null)
            return teeth.TryGetValue(toothNumber, out rxTooth);

        rxTooth = null;
        return false;
    }
}
