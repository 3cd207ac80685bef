/*
 * Request to open a cut view, carrying only the sender.
 */
namespace EvreNor
{
    public delegate void OnOpenCutViewRequestHandler(object sender);
}
