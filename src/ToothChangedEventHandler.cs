/*
 * Event signature for tooth changes, with the details in ChangedEventArgs.
 */
namespace EvreNor
{
    public delegate void ToothChangedEventHandler(object sender, ChangedEventArgs e);
}
