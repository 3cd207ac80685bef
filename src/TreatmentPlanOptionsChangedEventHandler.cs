/*
 * Handler shape for treatment plan option changes, taking the jaw, the options and event
 * arguments.
 */
using System;

namespace EvreNor
{
    public delegate void TreatmentPlanOptionsChangedEventHandler(
        object sender, Jaw jawIfKnow, TreatmentPlanOptions treatmentPlanOptions, EventArgs args);
}
