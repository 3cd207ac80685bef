/*
 * Markup object change kinds, where Undefined is value 0 and so the default.
 */
namespace EvreNor
{
    public enum DentalMarkupObjectChangeType
    {
        Undefined, AddedMarkupObject, RemovedMarkupObject
    }
}
