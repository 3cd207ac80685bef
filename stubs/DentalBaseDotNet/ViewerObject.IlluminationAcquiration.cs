// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerObject+IlluminationAcquiration: token restoring an object's illumination mode on Dispose.
namespace DentalBaseDotNet;

public partial class ViewerObject
{
    public partial class IlluminationAcquiration : IDisposable
    {
        private ViewerObject _owner;
        private readonly IlluminationAcquirationType? _previous;
        internal IlluminationAcquiration(ViewerObject owner, IlluminationAcquirationType? previous) { _owner = owner; _previous = previous; }
        public void Dispose() { _owner?.ReleaseIllumination(_previous); _owner = null; }
    }
}
