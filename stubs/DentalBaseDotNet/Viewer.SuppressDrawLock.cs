// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+SuppressDrawLock: a using-token that raises the viewer's _suppressDrawCounter counter until disposed.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public class SuppressDrawLock : IDisposable
    {
        private Viewer _viewer;

        internal SuppressDrawLock(Viewer viewer)
        {
            _viewer = viewer;
            Interlocked.Increment(ref viewer._suppressDrawCounter);
        }

        public void Dispose()
        {
            var viewer = Interlocked.Exchange(ref _viewer, null);
            if (viewer == null) return;
            Interlocked.Decrement(ref viewer._suppressDrawCounter);
            viewer.OnSuppressDrawLockReleased();
        }
    }
}
