/*
 * Event signature for changed implant planning data; the details travel in the event arguments.
 */
namespace EvreNor
{
    public delegate void ImplantPlanningDataChangedEventHandler(object sender, ImplantPlanningDataEventArgs e);
}
