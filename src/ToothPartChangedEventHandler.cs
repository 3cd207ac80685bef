/*
 * Event signature for tooth part changes, with the details in ChangedEventArgs.
 */
namespace EvreNor
{
    public delegate void ToothPartChangedEventHandler(object sender, ChangedEventArgs e);
}
