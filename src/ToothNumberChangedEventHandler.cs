/*
 * Standard sender and EventArgs signature for tooth number change notifications.
 */
using System;

namespace EvreNor
{
    public delegate void ToothNumberChangedEventHandler(object sender, EventArgs e);
}
