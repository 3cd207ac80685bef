using System.Windows.Controls;

namespace EvreNor;

/// <summary>
/// WPF host for a viewer control; says whether the viewer renders through Direct3D interop (D3DImage) or a hosted window.
/// </summary>
public partial class ViewerHost : ContentControl
{
    public ViewerHost(bool useD3DInterop)
    {
        UseD3DInterop = useD3DInterop;
    }

    public bool UseD3DInterop { get; }
}
