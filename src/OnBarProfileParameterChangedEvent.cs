using System;

namespace EvreNor
{
    /// <summary>
    /// On bar profile parameter changed event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="bp">The bp.</param>
    /// <param name="param">The parameter.</param>
    [Serializable]
    public delegate void OnBarProfileParameterChangedEvent(object sender, BarProfileConfigurable bp, BarProfileConfigurable.BarProfileParameter param);
}
