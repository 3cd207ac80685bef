/*
 * Handler shape for selection change notices, with plain event arguments.
 */
using System;

namespace EvreNor
{
    public delegate void SelectionChangedEventHandler(object sender, EventArgs e);
}
