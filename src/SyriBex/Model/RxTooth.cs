using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DentalConfig.JsonSerialization;
namespace EvreNor.SyriBex.Model;

/// <summary>
/// Represents Tooth Specific Information only available after clicking into the Rx Form UI
/// </summary>
[Serializable]
public record RxTooth
{
    /// <summary>
    /// Not persisted, so after deserialization this flag is always false, whatever it was when
    /// saved.
    /// </summary>
    [NonSerialized] private bool m_existsOnlyForUi = false; // Specifies if the system did not learn about the tooth via the original data construct. When we hydrated the data structure from the UI it is relevant to check if it is known

    public bool ExistsOnlyForUi
    {
        get => m_existsOnlyForUi;
        set => m_existsOnlyForUi = value;
    }

    private bool m_extracted = false;

    public bool Extracted
    {
        get => m_extracted;
        set => m_extracted = value;
    }

    private bool m_unmovable = false;

    public bool Unmovable
    {
        get => m_unmovable;
        set => m_unmovable = value;
    }

    private bool m_attachment = false;

    public bool Attachment
    {
        get => m_attachment;
        set => m_attachment = value;
    }

    private bool m_crown = false;

    public bool Crown
    {
        get => m_crown;
        set => m_crown = value;
    }

    private bool m_veneer = false;

    public bool Veneer
    {
        get => m_veneer;
        set => m_veneer = value;
    }

    private ToothIntegrity m_toothIntegrity;

    public ToothIntegrity ToothIntegrity
    {
        get => m_toothIntegrity;
        set => m_toothIntegrity = value;
    }

    /// <summary>
    /// Formatter deserialization does not run field initializers, so this default can be missing
    /// after loading; OnDeserialized restores it.
    /// </summary>
    private GapModeSettings gapModeSettings = new(OrthoGapMode.Default, 0.0, false);

    public GapModeSettings GapModeSettings
    {
        get => gapModeSettings;
        set => gapModeSettings = value;
    }

    private Dictionary<string, object> additionalData = new();

    public Dictionary<string, object> AdditionalData
    {
        get => additionalData;
        set => additionalData = value;
    }


    /// <summary>
    /// Runs after all fields are restored and fills the two collections that stored data may lack,
    /// so callers never see null here.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
        if (this.GapModeSettings == null)
        {
            // Do not use the quick "is not" null statement in here! It is only there to migrate from old .pritatrajects.
            // Resulting string is {EvreNor.Model.RxTooth} for a GapModeSettings is null, and we get a NRW error
            GapModeSettings = new GapModeSettings(OrthoGapMode.Default, 0.0, false);
        }

        if (AdditionalData == null)
        {
            AdditionalData = new Dictionary<string, object>();
        }
    }
    public RxTooth()
    {
    }

    /// <summary>
    /// Builds from form data. GapModeSettings keeps its default and ExistsOnlyForUi stays false.
    /// </summary>
    public RxTooth(DentalConfig.RxForm.JsonSerialization.Model.RxTooth formDataTooth)
    {
        Extracted = formDataTooth.Extracted;
        Unmovable = formDataTooth.Unmovable;
        Attachment = formDataTooth.Attachment;
        Crown = formDataTooth.Crown;
        Veneer = formDataTooth.Veneer;
        ToothIntegrity = formDataTooth.ToothIntegrity;
        AdditionalData = new Dictionary<string, object>();
        foreach (KeyValuePair<string, System.Text.Json.JsonElement> additionalDataEntry in formDataTooth.AdditionalData)
        {
            AdditionalData.Add(additionalDataEntry.Key, additionalDataEntry.Value.GetObject());
        }
    }

    /// <summary>
    /// As a record's copy constructor, this is also what `with` expressions use, so ExistsOnlyForUi
    /// is not carried over there either.
    /// </summary>
    public RxTooth(RxTooth rxTooth)
    {
        Extracted = rxTooth.Extracted;
        Unmovable = rxTooth.Unmovable;
        Attachment = rxTooth.Attachment;
        Crown = rxTooth.Crown;
        Veneer = rxTooth.Veneer;
        ToothIntegrity = rxTooth.ToothIntegrity;
        if(GapModeSettings == null)
        {
            GapModeSettings = new GapModeSettings(OrthoGapMode.Default, 0.0, false);
        }
        // Copies the values into this instance's own settings object, so editing the copy leaves
        // the source alone. The source's settings must be non-null.
        GapModeSettings.SelectedMode = rxTooth.GapModeSettings.SelectedMode;
        GapModeSettings.GapSize = rxTooth.GapModeSettings.GapSize;
        GapModeSettings.IsGapSizeSetByUser = rxTooth.GapModeSettings.IsGapSizeSetByUser;
        // The dictionary is new but its values are shared with the source. A null source
        // dictionary gives an empty one. Record equality compares this dictionary by reference, so
        // a copy never equals its source.
        AdditionalData = new Dictionary<string, object>();
        foreach (KeyValuePair<string, object> additionalDataEntry in (rxTooth.AdditionalData ?? new Dictionary<string, object>()).ToList())
        {
            AdditionalData.Add(additionalDataEntry.Key, additionalDataEntry.Value);
        }
    }

}
