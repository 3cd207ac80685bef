using System.Xml.Serialization;

namespace EvreNor;

/// <summary>
/// Bar profile whose outline is drawn by a plugin type (implementing BarProfilePluginInterface) named in the profile file.
/// </summary>
[Serializable]
public partial class BarProfilePlugin : BarProfileConfigurable
{
    [NonSerialized, XmlIgnore]
    private BarProfilePluginInterface _plugin;

    protected BarProfilePlugin() { }

    /// <summary>
    /// Assembly-qualified (or assembly-local) name of the type that draws the outline.
    /// </summary>
    [XmlAttribute]
    public string PluginTypeName { get; set; }

    [XmlIgnore]
    public BarProfilePluginInterface Plugin
    {
        get
        {
            if (_plugin == null && !string.IsNullOrWhiteSpace(PluginTypeName))
            {
                var type = Type.GetType(PluginTypeName, false)
                           ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(PluginTypeName, false)).FirstOrDefault(t => t != null);
                if (type != null && typeof(BarProfilePluginInterface).IsAssignableFrom(type))
                    _plugin = (BarProfilePluginInterface)Activator.CreateInstance(type);
            }
            return _plugin;
        }
        set => _plugin = value;
    }

    public override void UpdatePath()
    {
        var plugin = Plugin;
        if (plugin == null)
            throw new InvalidOperationException("Bar profile plugin '" + PluginTypeName + "' could not be loaded.");
        plugin.UpdatePath(this);
    }
}
