/*
 * Creates a placeholder viewer object for a tooth part type in a viewer.
 */
using DentalBaseDotNet;

namespace EvreNor.SurgicalGuide
{
    public interface ICanCreateDummy
    {
        ViewerObject CreateDummyObject(Viewer viewer, ToothPartType tp);
    }
}
