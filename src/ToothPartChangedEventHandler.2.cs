/*
 * Handler shape for tooth part changes, carrying changed event arguments.
 */
namespace EvreNor
{
    public delegate void ToothPartChangedEventHandler(object sender, ChangedEventArgs e);
}
