/*
 * Standard sender and EventArgs signature for selection change notifications.
 */
using System;

namespace EvreNor
{
    public delegate void SelectionChangedEventHandler(object sender, EventArgs e);
}
