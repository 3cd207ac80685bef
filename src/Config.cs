/*
 * Static configuration hub that wires the CAD-specific settings and color providers into the base
 * configuration, answers feature checks, and lazily loads the surgical guide sleeve, kit and drill
 * protocol libraries from the configured library folder. The static constructor runs before any
 * other member and installs the providers the rest of the class reads through ApplicationSettings.
 * Feature checks and the access check timer rely on delegates the host must assign beforehand. New
 * base error log entries are collected through a shared watermark and lock, then reported once,
 * with duplicates counted.
 */
using System;
using System.Windows;
using System.Text;
using System.Reflection;
using DentalBaseDotNet;
using DentalConfig;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using EvreNor.SurgicalGuide;
using Microsoft.Win32;
using DentalGUIHelper;
using System.Collections.ObjectModel;
using System.Linq;
using ArticulatorNameCollection = System.Collections.ObjectModel.ObservableCollection<DentalConfig.NameTableValue>;
using ArticulatorNameNotNullCollection = System.Collections.ObjectModel.ObservableCollection<DentalConfig.NameTableValueNotNull>;
using OpenCollection = System.Collections.ObjectModel.ObservableCollection<DentalConfig.ArticulatorItemOpen>;
using GridCollection = System.Collections.ObjectModel.ObservableCollection<DentalConfig.ArticulatorItemGrid>;
using System.Runtime.InteropServices;
using DentalConfig.Services.UI;

#pragma warning disable 1591

namespace EvreNor
{
    [Serializable()]
    public class Config : ConfigBase
    {
        /// <summary>
        /// Must be assigned by the host; while it stays null every feature check answers false.
        /// </summary>
        public static new DentalConfig.FeatureEnabledCheckDelegate FeatureEnabledCheckDelegate = null;
        public static new EvreNor.DAccessCheckTimerTriggerDelegate DAccessCheckTimerTriggerDelegate = null;

        /// <summary>
        /// Set only through the ApplicationSettings setter; when present it takes precedence over
        /// the base provider field.
        /// </summary>
        private static ApplicationSettingsProviderCAD _ApplicationSettingsProviderCADCustomInstance = null;

        public static new bool IsFeatureEnabled(string featureName)
        {
            DateTime? expiringDate;
            return IsFeatureEnabled(featureName, out expiringDate);
        }

        /// <summary>
        /// A failed delegate check is final. A successful one is returned as is when there is no
        /// dispatcher, the caller is off the UI thread or no main window exists. With a main window
        /// that is not an ICADWindow the answer is false. If the delegate is bound to some other
        /// object, the main window is asked and its answer and expiry date replace the delegate's.
        /// </summary>
        public static new bool IsFeatureEnabled(string featureName, out DateTime? ExpiringDate)
        {
            ExpiringDate = null;
            ICADWindow cad2WindowInterface = null;
            if (FeatureEnabledCheckDelegate != null)
            {
                bool Success = FeatureEnabledCheckDelegate(featureName, out ExpiringDate);
                if (!Success)
                    return false;

                if (Application.Current?.Dispatcher == null)
                    return Success;

                if (!Application.Current.Dispatcher.CheckAccess())
                    return Success;

                if (Application.Current == null || Application.Current.MainWindow == null)
                    return Success;

                if ((cad2WindowInterface = Application.Current.MainWindow as ICADWindow) == null)
                    return false;

                if (FeatureEnabledCheckDelegate.Target != cad2WindowInterface)
                    return cad2WindowInterface.IsFeatureEnabled(featureName, out ExpiringDate);
                else
                    return (Success);
            }
            return false;
        }

        /// <summary>
        /// Throws rather than guessing a result when the host has not assigned the delegate.
        /// </summary>
        public static new bool? DAccessCheckTimerTrigger()
        {
            if (DAccessCheckTimerTriggerDelegate == null)
                throw new InvalidProgramException("DAccessCheckTimerTriggerDelegate missing");

            return DAccessCheckTimerTriggerDelegate();
        }

        /// <summary>
        /// The settings provider is installed first because the library loaders and the error
        /// handler read ApplicationSettings.
        /// </summary>
        static Config()
        {
            ApplicationSettings = new ApplicationSettingsProviderCAD();
            ColorParams = new ColorProviderCAD();

            {
                string CS303 = null;
                CS303 = "";
                string CS304 = CS303 == null ? null : Encoding.ASCII.GetString(Convert.FromBase64String(CS303));
                if (CS304 != null && CS304.Length > 0 && Assembly.GetAssembly(Type.GetType(CS304)) == null)
                    throw new Exception("");
            }

            // Stops startup when the two assemblies' build days differ by more than one, so 100
            // and 101 pass while 100 and 102 throw.
            if (Math.Abs(DentalBaseDotNetInfo.BuildNumberDay - BuildInfo.BuildNumberDay) > 1)
                throw new Exception("Invalid Build Number Day (EvreNor vs DentalBaseDotNet");

            DentalConfig.AsyncAwaitHelperBase.CustomerID = DentalBaseDotNetInfo.CustomerID;
            // Error collection is skipped while async tasks run, so this handler collects what
            // accumulated once they finish.
            DentalConfig.AsyncAwaitHelperBase.AsyncTasksFinished += AsyncAwaitHelperBase_AsyncTasksFinished;

            // Trace asserts are switched on only when the customer ID is zero.
            DentalConfig.Services.UI.UIWindowsMessagingService.TraceAssertEnabled = DentalBaseDotNetInfo.CustomerID == 0;
        }

        static void AsyncAwaitHelperBase_AsyncTasksFinished(object sender, EventArgs e)
        {
            DoHandleNewDentalBaseErrorsThatHappenedMeanwhile();
        }

        public static new EvreNor.ApplicationSettingsProviderCAD ApplicationSettings
        {
            // Falls back to the base provider field; the as cast yields null when that field holds
            // a provider of another type.
            get
            {
                if (_ApplicationSettingsProviderCADCustomInstance != null)
                    return _ApplicationSettingsProviderCADCustomInstance;


                return _ApplicationSettingsProviderBase as EvreNor.ApplicationSettingsProviderCAD;
            }
            set
            {
                // Both fields are written so the base class and this class see the same provider.
                _ApplicationSettingsProviderBase = value;
                _ApplicationSettingsProviderCADCustomInstance = value;
            }
        }

        public static new ColorProviderCAD ColorParams
        {
            get
            {
                // Yields null when the base color field holds something other than a
                // ColorProviderCAD.
                return (_ColorParams as ColorProviderCAD);
            }
            set
            {
                _ColorParams = value;
            }
        }

        /// <summary>
        /// Each library is built on first access only; the default Lazy mode runs the loader once
        /// even if several threads ask at the same time.
        /// </summary>
        private static Lazy<SleeveLibrary> _sleeveLibrary = new Lazy<SleeveLibrary>(() =>
        {
            SleeveLibrary list = new SleeveLibrary();
            list.LoadFolder(ApplicationSettings.SurgicalGuideLibDir);
            return list;
        });

        private static Lazy<KitLibrary> _kitLibrary = new Lazy<KitLibrary>(() =>
        {
            KitLibrary list = new KitLibrary();            
            // Kits are loaded when the folder exists, or also for a missing folder when the
            // setting asks for the load error to surface.
            if (ApplicationSettings.LoadKitErrorIfPathIsNotExistent || Directory.Exists(ApplicationSettings.SurgicalGuideLibDir))
                list.LoadFolder(ApplicationSettings.SurgicalGuideLibDir);
            return list;
        });

        private static Lazy<DrillProtocolLibrary> _protocolLibrary = new Lazy<DrillProtocolLibrary>(() =>
        {
            DrillProtocolLibrary list = new DrillProtocolLibrary();
            // Drill protocols are loaded only from an existing folder; otherwise the library stays
            // empty.
            if (Directory.Exists(ApplicationSettings.SurgicalGuideLibDir))
                list.LoadFolder(ApplicationSettings.SurgicalGuideLibDir);

            return list;
        });

        public static DefaultParamProvider DefaultParameters = new DefaultParamProvider();
        public static AdjustingOcclusionsParamProvider AdjustingOcclusionsParameters = new AdjustingOcclusionsParamProvider();
        public static ArticulatorParamProvider ArticulatorParameters = new ArticulatorParamProvider();

        public static SleeveLibrary SleeveLibrary
        {
            get
            {
                // Every access also applies any pending library update, so callers always get the
                // current state after the first load.
                SleeveLibrary lib = _sleeveLibrary.Value;
                lib.ApplyPendingLibraryUpdate();
                return lib;
            }
        }

        public static KitLibrary KitLibrary
        {
            get
            {
                KitLibrary lib = _kitLibrary.Value;
                lib.ApplyPendingLibraryUpdate();
                return lib;
            }
        }

        public static DrillProtocolLibrary ProtocolLibrary
        {
            get
            {
                DrillProtocolLibrary lib = _protocolLibrary.Value;
                lib.ApplyPendingLibraryUpdate();
                return lib;
            }
        }

        /// <summary>
        /// These flags report whether a library has been loaded without triggering the load.
        /// </summary>
        public static bool IsSleeveLibraryInitialized { get { return _sleeveLibrary.IsValueCreated; } }

        public static bool IsKitLibraryInitialized { get { return _kitLibrary.IsValueCreated; } }

        public static bool IsProtocolLibraryInitialized { get { return _protocolLibrary.IsValueCreated; } }

        public static string CommandLine
        {
            get
            {
                return ApplicationSettingsProviderBase.CommandLine;
            }
        }

        private static object _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLockObject = new object();
        /// <summary>
        /// Watermark passed to the log query as its starting value; it moves forward after each
        /// successful collection.
        /// </summary>
        private static ulong _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue = 0;
        /// <summary>
        /// Clears the base error queue and resets the watermark so later collection starts over.
        /// </summary>
        public static void DoHandleNewDentalBaseErrorsThatHappenedMeanwhile_ClearAll()
        {
           DentalBaseLogging.ClearLastErrorMessageQueueInformation();
           _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue = 0;
        } //DoHandleNewDentalBaseErrorsThatHappenedMeanwhile_ClearAll

        /// <summary>
        /// Returns null when skipped (async tasks running, error level below -1, or the lock not
        /// obtained within one second), an empty string when nothing new was found, and otherwise
        /// the collected text, one line per distinct message.
        /// </summary>
        public static string DoHandleNewDentalBaseErrorsThatHappenedMeanwhile()
        {
            if(DentalConfig.AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0)
            {
                //don't do this potentially senseless expensive stuff here during async task steps
                //catch it when it has finished .
                return null;
            }

            if (ApplicationSettings.HandleNewDentalBaseErrorsThatHappenedMeanwhileErrorLevel < -1)
                return null;

            if (!System.Threading.Monitor.TryEnter(_DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLockObject, 1000))
            {
                return null;
            }
            // Kept so the watermark can be rolled back if reporting fails.
            string Out = "";
            ulong startLastTimeValue = _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue;
            try
            {
                Tuple<ulong, int, string>[] LastInfos =
                    DentalBaseLogging.GetLastErrorMessageQueueInformation(_DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue, ApplicationSettings.HandleNewDentalBaseErrorsThatHappenedMeanwhileErrorLevel);

                if(LastInfos == null || LastInfos.Length == 0)
                {
                    // The finally block still releases the lock on this early return.
                    return "";
                }

                // First pass counts how often each message text occurs; Item3 holds the text and
                // Item1 the value compared with the watermark.
                Dictionary<string, int> CountOfMessages = new Dictionary<string, int>();
                ulong last_THIS_LastTimeValue = 0;

                foreach (Tuple<ulong, int, string> info in LastInfos)
                {
                    last_THIS_LastTimeValue = Math.Max(_DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue, info.Item1);
                    int CountValue = 0;
                    CountOfMessages.TryGetValue(info.Item3, out CountValue);
                    CountOfMessages[info.Item3] = 1 + CountValue;
                }


                // Second pass writes each distinct text once in first-seen order, e.g. entries A,
                // B, A give "A[ 2 Times ]" and then "B".
                HashSet<string> alreadyAdded = new HashSet<string>();
                foreach (Tuple<ulong, int, string> info in LastInfos)
                {
                    last_THIS_LastTimeValue = Math.Max(_DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue, info.Item1);
     
                    if (alreadyAdded.Add(info.Item3))
                    {
                        int CountValue = 0;
                        if (CountOfMessages.TryGetValue(info.Item3, out CountValue) && CountValue > 1)
                            Out += info.Item3 + "[ " + CountValue + " Times ]" + Environment.NewLine;
                        else
                            Out += info.Item3 + Environment.NewLine;
                    }
                }
                // Moves the watermark to one past the value the loops produced, never lowering it,
                // so those entries are not returned again.
                _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue =
                    Math.Max(last_THIS_LastTimeValue + 1, _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue);
                System.Threading.Thread.Sleep(2);
            }
            finally
            {
                System.Threading.Monitor.Exit(_DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLockObject);
            }

            // Reporting happens after the lock is released, so a slow notification does not block
            // other callers.
            if(!string.IsNullOrEmpty(Out))
            {
                try
                {
                    ErrorReporting.AddSessionEvent("DentalBaseErrors:" + System.Environment.NewLine + Out);
                }
                catch(Exception)
                {
                    // Restoring the starting watermark makes the same entries come back on the
                    // next call, so a failed report is retried.
                    _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue = startLastTimeValue;
                }

                // The popup is optional; a failure there also rolls the watermark back.
                if (ApplicationSettings.ShowSolverenNotificationOfNewDentalBaseErrorsThatHappenedMeanwhile)
                {
                    try
                    {
                        SolverenNotification.Show(Out, "DentalBaseErrors", MessageBoxImage.Error, true);
                    }
                    catch (Exception)
                    {
                        _DoHandleNewDentalBaseErrorsThatHappenedMeanwhileLastTimeValue = startLastTimeValue;
                    }
                }
            }            

            return Out;
        } //DoHandleNewDentalBaseErrorsThatHappenedMeanwhile
    } //Config
}
