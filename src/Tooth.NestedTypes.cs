using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;

namespace EvreNor
{
    public partial class Tooth
    {
        /// <summary>
        /// Determines if the tooth is molar or premolar by its tooth number.
        /// </summary>
        /// <param name="toothNumber">The tooth number to check.</param> 
        /// <returns>True if the tooth number represents a molar or premolar, false otherwise.</returns>
        public static bool IsMolarOrPremolar(int toothNumber)
        {
            // Takes the last digit as the position in the quadrant, so 14 gives 4 and counts as
            // premolar, while 13 (canine) and 10 give false. A negative number gives a negative
            // remainder in C#, so it also gives false.
            return toothNumber % 10 > 3;
        }
        public bool ToothNumberIsMolarOrPremolar => ToothNumber % 10 > 3;
        /// <summary>
        /// Represents the terminology used for teeth based on their position in the quadrant.
        /// </summary>
        public enum ToothTerminology
        { 
            UNKNOWN,
            MOLAR,
            PREMOLAR,
            CANINE,
            INCISAL
        }
        /// <summary>
        /// Gets the terminology used for the tooth based on its position in the quadrant.
        /// </summary>
        /// <returns>The tooth terminology.</returns>
        public ToothTerminology ToothTermilogy
        {
            get
            {
                // Positions 1 to 8 map to a class. Any other value, including 0 or 9, gives
                // UNKNOWN.
                switch (PositionInQuadrant)
                {
                    case 1:
                    case 2:
                        return ToothTerminology.INCISAL;
                    case 3:
                        return ToothTerminology.CANINE;
                    case 4:
                    case 5:
                        return ToothTerminology.PREMOLAR;
                    case 6:
                    case 7:
                    case 8:
                        return ToothTerminology.MOLAR;
                    default:
                        return ToothTerminology.UNKNOWN;
                }
            }
        }

        private static ToothPartTypeCollection _PartPrioritiesCollection = new ToothPartTypeCollection(PartPriorities);
        private static Dictionary<ToothPartType, int>? _PartPrioritiesIndexDictionary = null;

        public List<ToothPart> GetAllPartsByTypeUnorderd(ToothPartTypeCollection type)
        {
            return GetAllPartsByType(type);
        }
        /// <summary>
        /// Returns a new list in the order of Parts. An empty set gives an empty list.
        /// </summary>
        public List<ToothPart> GetAllPartsByType(HashSet<ToothPartType> type)
        {
            List<ToothPart> toReturn = new List<ToothPart>();

            foreach (ToothPart tp in Parts)
            {
                if (type.Contains(tp.PartType))
                {
                    toReturn.Add(tp);
                }
            }
            return toReturn;
        }
        public static readonly Regex CopyConstructionInformationFromToothRegExp = new Regex(
            ".*RenderEffect.*Name|.*Material.*|.*ToothColor.*|m_.*ConstructionParam.*",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// A tooth whose IsUpper is null is treated as an upper tooth.
        /// </summary>
        public DentalBaseDotNet.Matrix4 CurrentJawTransformation => (IsUpper ?? true) ? CurrentJawTransformationUpperJaw : CurrentJawTransformationLowerJaw;
        private DentalBaseDotNet.Matrix4 CurrentJawTransformationUpperJaw => Jaw.CurrentJawTransformationUpperJaw;
        private DentalBaseDotNet.Matrix4 CurrentJawTransformationLowerJaw => Jaw.CurrentJawTransformationLowerJaw;

        private void UpdateAxisVisualizationDeferredInvoke()
        {
            try
            {
                // Does nothing unless an update is still pending, so repeated dispatcher calls
                // collapse into one redraw.
                if (_updateAxisVisualizationDeferredPending)
                {
                    if (ConfigBase.HasHardShutdownStarted)
                    {
                        return;
                    }
                    // While async tasks run, the redraw waits for AsyncTasksFinished. The flag
                    // ensures the handler is subscribed only once however often this runs.
                    if (AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0)
                    {
                        if (!_updateAxisVisualizationDeferredPendingAsyncAwait)
                        {
                            _updateAxisVisualizationDeferredPendingAsyncAwait = true;
                            AsyncAwaitHelperBase.AsyncTasksFinished += UpdateAxisVisualizationDeferred_AsyncAwaitHelperBase_AsyncTasksFinished;
                        }
                        return;
                    }
                    UpdateAxisVisualization();
                }
            }
            catch (Exception ex)
            {
                // The flag is true only when IsPrototypeRelease is explicitly false. A null
                // setting counts as a prototype release.
                ErrorReporting.HandleException(new Exception("UpdateAxisVisualizationDeferredInvoke crash", ex), !(Config.ApplicationSettings.IsPrototypeRelease ?? true));
            }
            finally
            {
                // Runs on every path, including the early returns, so the stored priority is
                // cleared even when the redraw was handed on to AsyncTasksFinished.
                _updateAxisVisualizationDeferredPendingWithPriority = default;
            }
        }

        /// <summary>
        /// The argument is ignored. It only lets the method be used where a callback takes one
        /// object argument.
        /// </summary>
        private void TriggerOnToothNumberChanged(object _)
        {
            if (OnToothNumberChanged != null)
            {
                OnToothNumberChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Defers change notifications for a set of teeth. Each tooth raises its queued events only
        /// when the last lock covering it is released.
        /// </summary>
        public class RaiseOnChangedEventLock : IDisposable
        {
            private List<Tooth>? _teeth;

            public RaiseOnChangedEventLock(IEnumerable<Tooth>? teeth)
            {
                if (teeth == null)
                {
                    return;
                }
                // Distinct makes each tooth's counter rise exactly once for this lock, matching
                // the single decrement on release.
                _teeth = new List<Tooth>(teeth.Distinct());
                foreach (Tooth t in _teeth)
                {
                    Interlocked.Increment(ref t._RaiseOnChangedEventLockCounter);
                }
            }

            public RaiseOnChangedEventLock(Tooth tooth) : this(new[] { tooth })
            {
            }

            public void Dispose()
            {
                DestroyAndRaiseOnChangedEventQueue();
            }

            public void DestroyAndRaiseOnChangedEventQueue()
            {
                // The list is taken and cleared first, so a second Dispose finds nothing and never
                // decrements twice.
                List<Tooth>? teeth = _teeth;
                _teeth = null;

                if (teeth == null || teeth.Count == 0)
                {
                    return;
                }

                foreach (Tooth t in teeth)
                {
                    // During dispatcher or hard shutdown the loop ends here, so this tooth and
                    // every later one keeps its counter raised.
                    if (t.Dispatcher == null || t.Dispatcher.HasShutdownFinished || (!t.Dispatcher.CheckAccess() && ConfigBase.HasHardShutdownStarted))
                    {
                        return;
                    }
                    // Only the release that brings the counter to zero raises the queue.
                    if (Interlocked.Decrement(ref t._RaiseOnChangedEventLockCounter) == 0)
                    {
                        t.RaiseOnChangedEventQueue();
                    }
                }
            }

            public IReadOnlyList<Tooth>? Teeth => _teeth;
        }


        [Serializable]
        public struct ToothAxisBackupToken
        {
            internal Vec3 AxisInsertion;
            internal Vec3 AxisTelescope;

            internal Vec3 AxisHybridCrownBottom;
            internal Vec3 AxisEndoCrownPost;
            internal Vec3 AxisAbutmentTop;

            /// <summary>
            /// Checks if the current token has a different axis compared to the provided token.
            /// </summary>
            /// <param name="b2">The token to compare against.</param>
            /// <returns>True if any of the axis values are different between the current token and the provided token, false otherwise.</returns>
            public bool IsSomethingDifferent(ToothAxisBackupToken b2)
            {
                // Two components that are both NaN or both infinite count as equal, so restoring a
                // NaN axis is not reported as a change.
                if (!AxisInsertion.Equal_Or_Both_NaN_Or_Infinity(b2.AxisInsertion)) return true;
                if (!AxisTelescope.Equal_Or_Both_NaN_Or_Infinity(b2.AxisTelescope)) return true;

                if (!AxisHybridCrownBottom.Equal_Or_Both_NaN_Or_Infinity(b2.AxisHybridCrownBottom)) return true;
                if (!AxisEndoCrownPost.Equal_Or_Both_NaN_Or_Infinity(b2.AxisEndoCrownPost)) return true;
                if (!AxisAbutmentTop.Equal_Or_Both_NaN_Or_Infinity(b2.AxisAbutmentTop)) return true;

                // compare with null!!!!
                if (EstimatedAxisMesial.HasValue != b2.EstimatedAxisMesial.HasValue || (EstimatedAxisMesial.HasValue && !EstimatedAxisMesial.Value.Equal_Or_Both_NaN_Or_Infinity(b2.EstimatedAxisMesial!.Value))) return true;
                if (EstimatedCenter.HasValue != b2.EstimatedCenter.HasValue || (EstimatedCenter.HasValue && !EstimatedCenter.Value.Equal_Or_Both_NaN_Or_Infinity(b2.EstimatedCenter!.Value))) return true;


                return false;
            }
            internal Vec3? EstimatedAxisMesial;
            internal Vec3? EstimatedCenter;
        }


        /// <summary>
        /// When these with-clauses are activated, all attempts to update the axis will be ignored and pending axis updates will be executed in the correct order when the final lock is released.
        /// </summary>
        /// <param name="t">The <see cref="Tooth"/> the updates pend with.</param>
        [Serializable]
        public class UpdateAxisVisualizationDisabledLock : IDisposable
        {
            private Tooth? _t;
            /// <summary>
            /// This is a public field, so it can still be changed after construction and before
            /// Dispose.
            /// </summary>
            public bool RefreshOnDispose = true;
            public UpdateAxisVisualizationDisabledLock(Tooth t, bool refreshOnDispose = true)
            {
                RefreshOnDispose = refreshOnDispose;
                _t = t;
                if (_t != null)
                {
                    Interlocked.Increment(ref _t._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent);
                }
            }
            public void Dispose()
            {
                Tooth? t = _t;
                _t = null;
                if (t != null)
                {
                    // If other locks are still held, the redraw is queued at Input priority
                    // instead of run now. With RefreshOnDispose false, only the counter drops.
                    bool allDone = Interlocked.Decrement(ref t._TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent) == 0;
                    if (RefreshOnDispose)
                    {
                        if (allDone)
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
            public Vec3 AxisMesialEstimate { get; private set; }
            public NeighborCacheHolder(Tooth t)
            {
                // With no tooth or no jaw, AxisMesialEstimate keeps the default vector.
                if (t == null || t.Jaw == null)
                {
                    return;
                }
                AxisMesialEstimate = t.AxisMesialEstimate(out _);
            }
        }


        /// <summary>
        /// A helper class to do secure neighbor calculations within the scope. If any other thread wants to read or change axis of a <see cref="Tooth"/> or any <see cref="ToothPart"/> within the scope, the other threads wait until the scope is left.
        /// Secure because they can always be created and the caller does not need to try for lock randomly.
        /// Inside this lock only atomic method calls are allowed, i.e. we assume the object stays stable after each method call.
        /// Otherwise we can end up in unintuitive race conditions, that cancel kind of this method.
        /// For removing teeth, saving and opening other LM screens the locker will wait until the scope is left. And after the LM screens are closed, the call will continue where they were left.
        /// </summary>
        /// <param name="t">The <see cref="Tooth"/> being locked.</param>
        public class SecureMultithreadedNeighborToothAccessLock : IDisposable
        {
            public WeakReference<Tooth>? Tooth { get; private set; }
            public SecureMultithreadedNeighborToothAccessLock(Tooth t)
            {
                // Held weakly so that an open lock does not keep a removed tooth alive. If the
                // tooth has been collected, Dispose does nothing.
                this.Tooth = new(t);
                // Lock not to get caught while in process
                Viewer? v = t.Parts.Select(tp => tp.Scene).FirstOrDefault(s => s != null);
                // A using declaration lives until the constructor ends. The braces below do not
                // shorten it.
                using var neighborLockCountLock = new Viewer.LockMapIDToViewerObject(v);
                {
                    t.NeighborLockCount++;
                    // Only the first lock builds the neighbour cache. Later locks share it until
                    // the count returns to zero.
                    t.NeighborCache ??= new(t);
                }
            }
            public void Dispose()
            {
                if (Tooth != null)
                {
                    if (Tooth.TryGetTarget(out Tooth t))
                    {
                        if (t == null)
                        {
                            return;
                        }
                        // lock not to get caught while in process
                        Viewer? v = t.Parts.Select(tp => tp.Scene).FirstOrDefault(s => s != null);
                        using (var neighborLockCountLock = new Viewer.LockMapIDToViewerObject(v))
                        {
                            t.NeighborLockCount--;
                            // The last release drops the cache, so the next lock recomputes the
                            // estimates.
                            if (t.NeighborLockCount == 0)
                            {
                                t.NeighborCache = null;
                            }
                        }
                        Tooth = null;
                    }
                }
            }
        }
    }
}
