// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+ContextMenusDisabledLock: a using-token that raises the viewer's _contextMenusDisabledCounter counter until disposed.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public class ContextMenusDisabledLock : IDisposable
    {
        private Viewer _viewer;
        private readonly bool _alsoDisableExpertWizardButton;

        internal ContextMenusDisabledLock(Viewer viewer, bool alsoDisableExpertWizardButton)
        {
            _viewer = viewer;
            Interlocked.Increment(ref viewer._contextMenusDisabledCounter);
            _alsoDisableExpertWizardButton = alsoDisableExpertWizardButton;
            if (alsoDisableExpertWizardButton) Interlocked.Increment(ref viewer._expertWizardButtonDisabledCounter);
            viewer.RaiseOnUpdatedContextMenusDisabled();
        }

        public void Dispose()
        {
            var viewer = Interlocked.Exchange(ref _viewer, null);
            if (viewer == null) return;
            Interlocked.Decrement(ref viewer._contextMenusDisabledCounter);
            if (_alsoDisableExpertWizardButton) Interlocked.Decrement(ref viewer._expertWizardButtonDisabledCounter);
            viewer.RaiseOnUpdatedContextMenusDisabled();
        }
    }
}
