namespace EvreNor
{
    /// <summary>
    /// Event handler for imlpant planning data changed event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ImplantPlanningDataChangedEventHandler(
        object sender, ImplantPlanningDataEventArgs e);
}
