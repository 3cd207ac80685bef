namespace EvreNor
{
    /// <summary>
    /// This handler provides a way to open the cut viewer
    /// </summary>
    /// <param name="sender"></param>
    public delegate void OnOpenCutViewRequestHandler(object sender);
}
