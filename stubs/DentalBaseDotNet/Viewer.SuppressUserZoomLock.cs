// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+SuppressUserZoomLock: a using-token that raises the viewer's _suppressUserZoomCounter counter until disposed.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public class SuppressUserZoomLock : IDisposable
    {
        private Viewer _viewer;

        internal SuppressUserZoomLock(Viewer viewer)
        {
            _viewer = viewer;
            Interlocked.Increment(ref viewer._suppressUserZoomCounter);
        }

        public void Dispose()
        {
            var viewer = Interlocked.Exchange(ref _viewer, null);
            if (viewer == null) return;
            Interlocked.Decrement(ref viewer._suppressUserZoomCounter);
        }
    }
}
