/*
 * Declares the handler shape for tooth number change notices, taking a sender and plain event
 * arguments.
 */
using System;

namespace EvreNor
{
    public delegate void ToothNumberChangedEventHandler(object sender, EventArgs e);
}
