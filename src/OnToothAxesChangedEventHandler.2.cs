namespace EvreNor
{
    /// <summary>
    /// On tooth axes changed event handler.
    /// </summary>
    /// <param name="t">The t.</param>
    public delegate void OnToothAxesChangedEventHandler(Tooth t);
}
