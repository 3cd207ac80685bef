// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+LockMapIDToViewerObject: holds the viewer's ID-to-object map lock (re-entrant, per thread) until disposed.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public partial class LockMapIDToViewerObject : IDisposable
    {
        private object _lock;

        // A null viewer gives a lock that holds nothing.
        public LockMapIDToViewerObject(Viewer viewer)
        {
            if (viewer == null) return;
            Monitor.Enter(viewer._mapIDToViewerObjectLock);
            _lock = viewer._mapIDToViewerObjectLock;
        }

        public void Dispose()
        {
            var l = Interlocked.Exchange(ref _lock, null);
            if (l != null && Monitor.IsEntered(l)) Monitor.Exit(l);
        }
    }
}
