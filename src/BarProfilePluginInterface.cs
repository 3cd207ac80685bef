/*
 * Implemented by objects that update a path when given a BarProfilePlugin.
 */
namespace EvreNor;

public interface BarProfilePluginInterface
{
    void UpdatePath(BarProfilePlugin plugin);
}
