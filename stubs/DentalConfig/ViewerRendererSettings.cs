// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ViewerRendererSettings: renderer options a viewer is given (the renderer itself is a stand-in).
namespace DentalConfig;

public partial class ViewerRendererSettings
{
    public enum AAModeFlagsValue
    {
        None = 0,
        MultiSample = 1,
        StencilMaxSampleCount = 2,
        MastreSSMKAndStencil = 3,
    }

    public enum TransparencyModeFlagsValue
    {
        NoGPUTransparency = 0,
        FastTransparency = 1,
        FastTransparencyOIT = 2,
    }

    public int AAMode { get; set; }
    public int ShaderSupport { get; set; }
    public int TransparencyMode { get; set; }
    public bool RangeImageGPURendererSupported { get; set; }
}
