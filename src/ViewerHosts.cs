/*
 * Two ViewerHost variants: one takes the main-viewer D3D interop setting, and the other always
 * passes true.
 */
namespace EvreNor {

	public class SharedViewerHost : ViewerHost {
		public SharedViewerHost() : base(Config.ApplicationSettings.UseD3DInteropForMainViewer) {
		}
	}

	public class D3DViewerHost : ViewerHost {
		public D3DViewerHost() : base(true) {
		}
	}
}
