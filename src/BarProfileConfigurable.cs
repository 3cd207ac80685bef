/*
 * Callback signature for reporting which parameter of a configurable bar profile changed.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public delegate void OnBarProfileParameterChangedEvent(object sender, BarProfileConfigurable bp, BarProfileConfigurable.BarProfileParameter param);
}
