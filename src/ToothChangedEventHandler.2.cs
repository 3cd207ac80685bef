/*
 * Handler shape for tooth changes, carrying changed event arguments.
 */
namespace EvreNor
{
    public delegate void ToothChangedEventHandler(object sender, ChangedEventArgs e);
}
