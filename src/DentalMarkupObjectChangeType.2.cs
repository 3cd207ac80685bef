/*
 * Names the kinds of markup object change; the default zero value is Undefined.
 */
namespace EvreNor
{
    public enum DentalMarkupObjectChangeType
    {
        Undefined = 0,
        AddedMarkupObject = 1,
        RemovedMarkupObject = 2,
    }
}
