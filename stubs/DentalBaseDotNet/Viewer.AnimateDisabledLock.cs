// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+AnimateDisabledLock: while one is held, view changes are applied at once instead of animated.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public partial class AnimateDisabledLock : IDisposable
    {
        private Viewer _viewer;

        public AnimateDisabledLock(Viewer viewer)
        {
            _viewer = viewer;
            if (viewer != null) Interlocked.Increment(ref viewer._animateDisabledCount);
        }

        public void Dispose()
        {
            var v = Interlocked.Exchange(ref _viewer, null);
            if (v != null) Interlocked.Decrement(ref v._animateDisabledCount);
        }
    }
}
