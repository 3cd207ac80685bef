/*
 * Callback signature for reporting which abutment design parameter changed.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public delegate void OnAbutmentDesignParameterChangedEvent(object sender, AbutmentDesign bp, AbutmentDesign.AbutmentDesignParameter param);
}
