using DentalBaseDotNet;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// An object that has a dummy and implements creation of such a dummy implements this interface.
/// </summary>
public interface ICanCreateDummy
{
    /// <summary>
    /// Creates a viewer object based on a specific algorithm to imitate the specific version of scanned object that is represented by the library-managed object.
    /// </summary>
    ViewerObject CreateDummyObject(Viewer viewer, ToothPartType tp);
}
