// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+PolygonSelectionDisabledLock: a using-token that raises the viewer's _polygonSelectionDisabledCounter counter until disposed.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public class PolygonSelectionDisabledLock : IDisposable
    {
        private Viewer _viewer;

        internal PolygonSelectionDisabledLock(Viewer viewer)
        {
            _viewer = viewer;
            Interlocked.Increment(ref viewer._polygonSelectionDisabledCounter);
        }

        public void Dispose()
        {
            var viewer = Interlocked.Exchange(ref _viewer, null);
            if (viewer == null) return;
            Interlocked.Decrement(ref viewer._polygonSelectionDisabledCounter);
        }
    }
}
