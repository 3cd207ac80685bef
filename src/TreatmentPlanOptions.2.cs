/*
 * Declares the handler for treatment plan option changes, carrying the sender, a jaw, the options
 * and event arguments.
 */
using EvreNor;
using EvreNor.SyriBex;
using Newtonsoft.Json;
using System;

namespace EvreNor
{
public delegate void TreatmentPlanOptionsChangedEventHandler(object sender, EvreNor.Jaw jawIfKnow, TreatmentPlanOptions treatmentPlanOptions, EventArgs args);
}
