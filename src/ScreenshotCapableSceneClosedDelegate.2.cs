namespace EvreNor
{
    /// <summary>
    /// Occurs when a <see cref="EvreNor.Scene"/> instance has been closed (but not disposed).
    /// </summary>
    public delegate void ScreenshotCapableSceneClosedDelegate(Scene scene);
}
