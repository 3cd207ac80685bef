using DentalBaseDotNet;

namespace EvreNor;

/// <summary>
/// Old and new implant planning data of a jaw's ImplantPlanningDataChanged event.
/// </summary>
public partial class ImplantPlanningDataEventArgs : EventArgs
{
    public ImplantPlanningDataEventArgs(ImplantPlanningData oldData, ImplantPlanningData newData)
    {
        OldData = oldData;
        NewData = newData;
    }

    public ImplantPlanningData OldData { get; }

    public ImplantPlanningData NewData { get; }
}
