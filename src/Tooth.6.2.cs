/*
 * Disposable guards on Tooth scope shared per-tooth state. The axis guard decrements a counter
 * that suppresses axis-visualization updates and, if RefreshOnDispose is set, refreshes at once
 * when the count reaches zero or defers the refresh otherwise. The neighbor guard counts holders
 * under a scene map lock, builds the cached mesial axis estimate if none exists, and drops it when
 * the count returns to zero. Each creation must be matched by one Dispose so the counts balance.
 */
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.Editors;
using EvreNor.Undo;
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Timers;
using System.Windows.Threading;

namespace EvreNor
{
    #region Tooth

    public partial class Tooth
    {
        #region enums

        public enum ToothTerminology
        {
            UNKNOWN,
            MOLAR,
            PREMOLAR,
            CANINE,
            INCISAL
        }

        #endregion

        #region subclasses

        public partial class UpdateAxisVisualizationDisabledLock : IDisposable
        {
            public void Dispose()
            {
                // Taking and clearing _t first makes a repeated Dispose a no-op, so the counter is
                // decremented only once.
                var t = _t;
                _t = null;
                if (t is not null)
                {
                    var ignoreUpdateEvent = Interlocked.Decrement(ref t._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent);
                    if (RefreshOnDispose)
                    {
                        // Zero means no other guard still suppresses updates, so refresh now;
                        // otherwise queue it at Input priority.
                        if (ignoreUpdateEvent == 0)
                        {
                            t.UpdateAxisVisualization();
                        }
                        else
                        {
                            t.UpdateAxisVisualizationDeferred(DispatcherPriority.Input);
                        }
                    }
                }
            }
        }


        public class NeighborCacheHolder
        {
            public DentalBaseDotNet.Vec3 AxisMesialEstimate { get; private set; }

            public NeighborCacheHolder(Tooth t)
            {
                // With no tooth or jaw, AxisMesialEstimate keeps its default value.
                if (t == null || t.Jaw == null) return;
                bool success;
                AxisMesialEstimate = t.AxisMesialEstimate(out success, true, false);
            }
        }

        public class SecureMultithreadedNeighborToothAccessLock : IDisposable
        {
            /// <summary>
            /// A weak reference does not keep the tooth alive; if it was collected, Dispose skips
            /// the decrement.
            /// </summary>
            public WeakReference<Tooth> Tooth { get; private set; }
            public SecureMultithreadedNeighborToothAccessLock(Tooth t)
            {
                Tooth = new WeakReference<Tooth>(t);
                // The lock uses the scene of the first part that has one.
                var scene = t.Parts.Select(tp => tp.Scene).FirstOrDefault(s => s is not null);
                using (new DentalBaseDotNet.Viewer.LockMapIDToViewerObject(scene))
                {
                    t.NeighborLockCount++;
                    if (t.NeighborCache == null)
                    {
                        t.NeighborCache = new NeighborCacheHolder(t);
                    }
                }
            }
            public void Dispose()
            {
                if (Tooth != null && Tooth.TryGetTarget(out Tooth tooth))
                {
                    var scene = tooth.Parts.Select(tp => tp.Scene).FirstOrDefault(s => s is not null);
                    using (new DentalBaseDotNet.Viewer.LockMapIDToViewerObject(scene))
                    {
                        tooth.NeighborLockCount--;
                        // Only the last holder clears the cache, so the next first lock recomputes
                        // it.
                        if (tooth.NeighborLockCount == 0)
                        {
                            tooth.NeighborCache = null;
                        }
                    }
                    Tooth = null;
                }
            }
        }
        #endregion
    }

    #endregion
}
