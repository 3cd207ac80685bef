// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+SuppressUserInputLock: a using-token that raises the viewer's _suppressUserInputCounter counter until disposed.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public class SuppressUserInputLock : IDisposable
    {
        private Viewer _viewer;

        internal SuppressUserInputLock(Viewer viewer)
        {
            _viewer = viewer;
            Interlocked.Increment(ref viewer._suppressUserInputCounter);
        }

        public void Dispose()
        {
            var viewer = Interlocked.Exchange(ref _viewer, null);
            if (viewer == null) return;
            Interlocked.Decrement(ref viewer._suppressUserInputCounter);
        }
    }
}
