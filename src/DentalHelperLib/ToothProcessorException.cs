/*
 * Collects failures from tooth processing into one exception object that callers keep filling and
 * later show to the user. The AddError and AddErrorException overloads all lead into AddReason and
 * AddTooth. Those two drop duplicates and set the error flag. Exceptions are kept in a separate
 * list, deduplicated by their text, and each addition is traced and logged as a session event.
 * ToString and ShowToothProcessorErrorToUser read the collected reasons, teeth and exceptions
 * back, translate them and build a short summary or grouped dialog text. A sink subclass turns
 * every add call into a no-op.
 */
using System;
using System.Collections.Generic;
using DentalConfig;
using DentalConfig.Utils;
using DentalGUIHelper;
using System.Windows;
using System.Linq;
using System.Diagnostics;
using EvreNor;
using DentalBaseDotNet;   // for exceptions

namespace DentalHelperLib
{
    /// <summary>
    /// Serves both as a thrown exception and as an accumulator passed through processing, so
    /// whether anything went wrong is read from Error, not from the object's existence.
    /// </summary>
    public class ToothProcessorException : Exception
    {
        /// <summary>
        /// Main message key; never null or empty, because the constructor substitutes UnknownError.
        /// </summary>
        private string m_WhatWentWrong;
        /// <summary>
        /// True means WhatWentWrong is shown as it is in ToString; null or false means it is looked
        /// up in the translation table first.
        /// </summary>
        private bool? m_WhatWentWrongAlreadyTranslated;

        /// <summary>
        /// Reason strings in insertion order without duplicates; read and added under lock(this).
        /// </summary>
        private List<string> m_WhyItWentWrong;
        /// <summary>
        /// Affected teeth without duplicates, filled only through AddTooth.
        /// </summary>
        private List<Tooth> m_teeth;

        /// <summary>
        /// Set by the first AddReason or AddTooth call and never cleared; AddErrorException always
        /// reaches AddReason, so any exception add on this class sets it.
        /// </summary>
        private bool m_Error;

        /// <summary>
        /// Passes null to the string constructor, so WhatWentWrong becomes UnknownError.
        /// </summary>
        public ToothProcessorException() : this(null)
        {}

        public ToothProcessorException(string whatcouldpossiblygowrong                                       ) : this(whatcouldpossiblygowrong, null) { }
        /// <summary>
        /// Distinct exceptions given to AddErrorException or created there from a bare reason;
        /// compared by their ToString text.
        /// </summary>
        private List<Exception> _exceptions { get; } = new List<Exception>();

        /// <summary>
        /// The base message wraps the text, e.g. null gives ToothProcessorException(UnknownError);
        /// the translation flag is stored as given.
        /// </summary>
        public ToothProcessorException(string whatcouldpossiblygowrong, bool? whatcouldpossiblygowrong_alreadyTranslated ) : base("ToothProcessorException("+(string.IsNullOrEmpty(whatcouldpossiblygowrong) ? "UnknownError":whatcouldpossiblygowrong)+")")
        {
            m_teeth = new List<Tooth>();
            m_WhyItWentWrong = new List<string>();
            m_Error = false;

            m_WhatWentWrongAlreadyTranslated = whatcouldpossiblygowrong_alreadyTranslated;

            m_WhatWentWrong = (string.IsNullOrEmpty(whatcouldpossiblygowrong)) ? "UnknownError" : whatcouldpossiblygowrong;
        }


        // use the following to generate the exception:
        // DentalHelperLib.ToothProcessorException tex = new DentalHelperLib.ToothProcessorException(this);
        public ToothProcessorException(object sender) : this(sender.GetType().ToString() + ".Error")
        {}

        // Public attributes
        public override string Message {
            // Combines the translated summary from ToString, the base message and the inner
            // exception chain, e.g. ToothProcessorException[<summary> (ToothProcessorException(X))
            // <inner> ].
            get {


                string msg = base.Message;

                // Empty when there is no inner exception, so nothing extra is appended.
                var innerEx = InnerException != null ? ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(InnerException) : "";

                return "ToothProcessorException[" + this.ToString()+" ("+ msg + ") "+ innerEx + " ]";
            }
        }

        public List<Tooth> Teeth
        {
            get {

                // Returns a copy, so callers cannot change the collected teeth through it.
                return new List<Tooth>(m_teeth);  
            }
        }

        public string WhatWentWrong 
        { 
            get 
            {
                return m_WhatWentWrong;
            } 
        }

        public bool Error
        {
            get
            {
                // Reading Error has a side effect: while the flag is set, each read sends this
                // exception to error reporting when auto-run crash reporting is on during
                // auto-run, or when the general reporting setting is on.
                if (m_Error)
                {
                    if( (ApplicationSettings.AutoRunReportProcessorExceptionsAsCrashReports && ApplicationSettings.AutoRun) ||
                        ApplicationSettings.ToothProcessorExceptionsShouldBeReportedInErrorHandling)
                    {
                        DentalConfig.ErrorReporting.HandleException(this, false);
                    }
                }
                return m_Error;
            }
        }

        public List<string> Reasons 
        {
    
            get
            {

                // Copy taken under the same lock as AddReason, so the caller gets a stable
                // snapshot.
                lock(this)
                {
                    return new List<string>(m_WhyItWentWrong);
                }
            }
        }




        // Internal functions
        public bool AnyReasonEquals(string str) 
        {
            // Compares case-insensitively with the invariant culture; a null argument matches a
            // null entry.
            if (Reasons.Any((r)=> { return str == null ? r == null : str.Equals(r, StringComparison.InvariantCultureIgnoreCase); } ))
            {
                return true;
            }
            return false;
        }

        public bool AnyReasonEqualsUserBreak()
        {
            // Looks for the reason text UserBreak using the case-insensitive comparison above.
            return AnyReasonEquals("UserBreak");
        }

        /// <summary>
        /// Unlike AddErrorException, stores no exception object; traces and logs one session event
        /// per tooth, and none when teeth is null or empty.
        /// </summary>
        public virtual void AddError(string reason, List<Tooth> teeth)
        {
            if (reason != null)
            {
                AddReason(reason);
            }

            if (teeth != null)
            {
                foreach (Tooth t in teeth)
                {
                    AddTooth(t);
                    Trace.WriteLine("ToothProcessorException-Error: " + reason + " for tooth "+t);
                    DentalConfig.ErrorReporting.AddSessionEvent("ToothProcessorException-Error: " + reason + " for tooth " + t);
                }
            }
        }
        public virtual void AddError(string reason, List<Tooth> teeth, System.Exception exc)
        {
            // A null exception goes to the plain overload, so nothing is added to Exceptions;
            // otherwise AddErrorException also appends the exception message to the reason.
            if (exc == null)
                AddError(reason, teeth);
            else
                AddErrorException(reason, exc, teeth);
        }
        /// <summary>
        /// Traces and logs one event even when both arguments are null, though state then stays
        /// unchanged.
        /// </summary>
        public virtual void AddError(string reason, Tooth tooth)
        {
            if (reason != null)
            {
                AddReason(reason);
            }

            if (tooth != null)
            {
                AddTooth(tooth);
            }
            Trace.WriteLine("ToothProcessorException-Error: " + reason + " for tooth " + tooth);
            DentalConfig.ErrorReporting.AddSessionEvent("ToothProcessorException-Error: " + reason + " for tooth " + tooth);
        }
        public virtual void AddError(string reason, Tooth tooth, System.Exception exc)
        {
            // Same split as the list overload: with an exception, the single tooth is wrapped in a
            // list further down.
            if (exc == null)
                AddError(reason, tooth);
            else
                AddErrorException(reason, exc, tooth);
        }
        /// <summary>
        /// Goes through AddErrorException with an empty tooth list, so an Exception carrying the
        /// reason as its message is stored as well.
        /// </summary>
        public void AddError(string reason)
        {
            AddErrorException(reason, null);
        }

        public void AddErrorException(System.Exception exc)
        {
            // With a null reason, the stored reason is just the exception message in parentheses,
            // e.g. " ( disk ) ".
            AddErrorException(null, exc);
        }
        public void AddErrorException(System.Exception exc, List<Tooth> teeth)
        {
            AddErrorException(null, exc, teeth);
        }
        public void AddErrorException(System.Exception exc, Tooth t)
        {
            // A single tooth is wrapped in a list; null gives no teeth.
            AddErrorException(null, exc, t != null ? new List<Tooth> { t } : null);
        }



        public void AddErrorException(string reason, System.Exception exc)
        {
            AddErrorException(reason, exc, new List<Tooth>());
        }
        public virtual void AddErrorException(string reason, System.Exception exc,Tooth tooth)
        {
            AddErrorException(reason,exc, tooth!=null?new List<Tooth>{tooth}:null);
        }
        /// <summary>
        /// Central add path that every other exception overload ends in.
        /// </summary>
        public virtual void AddErrorException(string reason, System.Exception exc, List<Tooth> teeth)
        {
            // A null reason becomes empty so it can be concatenated; AddReason therefore always
            // runs and sets the error flag.
            if (reason == null)
                reason = "";
            // Without an exception, one is created from the reason so Exceptions reflects every
            // call; with one, its message is appended, e.g. reason Load and message disk give
            // "Load ( disk ) ", the form ExtractExceptionsOfType later strips again.
            if (exc == null)
                exc = new Exception(reason);
            else
                reason = reason + " ( " + exc.Message + " ) ";

            // Two exceptions with the same ToString text, which includes the stack trace when
            // present, are stored once.
            if (_exceptions.Any(e => e.ToString() == exc.ToString()) == false)
                _exceptions.Add(exc);

            if (reason != null)
            {
                AddReason(reason);
            }

            // The session event and trace name the teeth by number when any are given; otherwise
            // they carry only the reason.
            if (teeth != null && teeth.Count > 0)
            {
                teeth.ForEach((t)=>
                {
                    AddTooth(t);
                });
                DentalConfig.ErrorReporting.AddSessionEvent("ToothProcessorException-Error: " + reason + " for Teeth(" + EvreNor.ToothList.ToothNumbersForFileNames(teeth, true) + ")");
                Trace.WriteLine("ToothProcessorException-Error: " + reason + " for Teeth(" + EvreNor.ToothList.ToothNumbersForFileNames(teeth, true) + ")  Exception: " + (exc?.ToString()));
            }
            else
            {
                DentalConfig.ErrorReporting.AddSessionEvent("ToothProcessorException-Error: " + reason);
                Trace.WriteLine("ToothProcessorException-Error: " + reason +" Exception: " + (exc?.ToString()));
            }

        }

        /// <summary>
        /// Returns a copy, so the stored list cannot be changed through it.
        /// </summary>
        public IReadOnlyList<Exception> Exceptions => new List<Exception>(_exceptions);

        public override string ToString()
        {

            // Builds the short summary: main message, tooth numbers, then translated reasons
            // joined by slashes. E.g. key A, teeth 11 and 12, reasons r1 and r2 give T(A) (Tooth:
            // 11 12). T(r1)/T(r2). where T is the translation; with no teeth the middle part is
            // (Tooth:).
            lock(this)
            {
                string msg = (m_WhatWentWrongAlreadyTranslated.HasValue && m_WhatWentWrongAlreadyTranslated.Value ) ? WhatWentWrong : DentalConfig.ConfigBase.Translation[WhatWentWrong];
                msg += " (Tooth:";
                foreach (var t in Teeth)
                {
                    msg += " "+t.ToothNumber;
                }
                msg += "). ";
                // b marks the first reason so no leading slash is written.
                var b = true;
                foreach(var r in Reasons)
                {
                    if(!b)
                        msg += "/";
                    var str = DentalConfig.ConfigBase.Translation[r];
                    msg += str;
                    b = false;
                }
                msg += ".";

                return msg;
            }
        }

        /// <summary>
        /// Sets the flag even when the tooth is already present; duplicates are found with
        /// Contains, that is by Tooth's equality.
        /// </summary>
        private void AddTooth(Tooth tooth)
        {
            lock(this)
            {
                m_Error = true;
                if (m_teeth.Contains(tooth))
                    return;
                m_teeth.Add(tooth);
            }
        }

        /// <summary>
        /// Keeps a reason only if no stored one gives CompareTo 0 against it; the flag is set even
        /// for a duplicate.
        /// </summary>
        private void AddReason(string reason)
        {

            lock(this)
            {
                m_Error = true;
                foreach (string r in m_WhyItWentWrong)
                {
                    if (r.CompareTo(reason) == 0)
                        return;
                }
                m_WhyItWentWrong.Add(reason);
            }
        }

        /// <summary>
        /// Returns true when MultiMessageBox.Show yields 0; Ok is the first entry of buttons, and
        /// Cancel is added only when allowCancel is set.
        /// </summary>
        public static bool ShowPrototypeWarningMessage(string translationKeywordForPrototype, bool allowCancel)
        {
            string[] buttons = allowCancel
                ? new string[] { "PrototypeWarningMessageBox.Ok", "PrototypeWarningMessageBox.Cancel" }
                : new string[] { "PrototypeWarningMessageBox.Ok" };
            return MultiMessageBox.Show(
                    ConfigBase.Translation["PrototypeWarningMessageBox.Title"],
                    ConfigBase.Translation.StringFormat(
                        "PrototypeWarningMessageBox",
                        ConfigBase.Translation[translationKeywordForPrototype]),
                    null,
                    buttons) == 0;
        }

        
        /// <summary>
        /// Same title and text as the dialog, shown as a notification with no answer returned.
        /// </summary>
        public static void ShowPrototypeWarningMessageAsNotification(string translationKeywordForPrototype)
        {
        
        
            SolverenNotification.Show(
                                    ConfigBase.Translation.StringFormat(
                                        "PrototypeWarningMessageBox",
                                        ConfigBase.Translation[translationKeywordForPrototype]),

                                    ConfigBase.Translation["PrototypeWarningMessageBox.Title"],
                                    "PrototypeWarningIcon", true);
        }
    

        /// <summary>
        /// Removes leftovers after an exception message was cut out of a reason: empty parentheses
        /// with a semicolon, doubled spaces, and surrounding semicolons, line breaks and spaces.
        /// E.g. "Load  " becomes "Load", and a lone "( )" or "()" becomes empty.
        /// </summary>
        private static void ClearEmptyReason(ref string reasons)
        {
            reasons = reasons.Replace("(  ) ;","");
            reasons = reasons.Replace("(  );","");
            reasons = reasons.Replace("  ", " ");
            reasons = reasons.Trim(new char[] { ';', '\r', '\n', ' ' });
            if( reasons=="( )")
                reasons = "";
            if (reasons== "()")
                reasons = "";
            reasons = reasons.Trim(new char[] { ';', '\r', '\n', ' ' });
                    
        }
        /// <summary>
        /// Pulls every exception of type T or a subtype out of the caller's list, so later calls no
        /// longer see it and it is reported once, under the first matching type in the caller's
        /// order. It also cuts the exception's message, in the spacing variants AddErrorException
        /// produces, its bare message and its ToString text out of every reason.
        /// </summary>
        private static List<T> ExtractExceptionsOfType<T>(List<Exception> Exceptions, List<string> removeFromReasons) where T : Exception
        {
            var list = Exceptions.Where((e) => { return e is T; }).Cast<T>().ToList<T>();
            if (list.Count == 0)
            {
                return list;
            }

            Exceptions.RemoveAll((e)=>list.Contains(e));

            if (removeFromReasons != null && removeFromReasons.Count > 0)
            {
                foreach (T exc in list)
                {
                                  
                    for (int i = 0; i < removeFromReasons.Count; i++)
                    {
                        var s = removeFromReasons[i];

                        // E.g. "Load ( disk ) " loses "( disk )", leaving "Load  ", which
                        // ClearEmptyReason turns into "Load"; a reason that was only " ( disk ) "
                        // ends empty.
                        s = s.Replace("( " + exc.Message + ")", "");
                        s = s.Replace("( " + exc.Message + " )", "");
                        s = s.Replace("(" + exc.Message + " )", "");
                        s = s.Replace("(" + exc.Message + ")", "");
                        if (!string.IsNullOrEmpty(exc.Message))
                            s = s.Replace(exc.Message, "");
                        s = s.Replace(exc.ToString(), "");

                        ClearEmptyReason(ref s);

                        // A reason emptied this way is dropped, and i is stepped back so the
                        // element that moved into its slot is not skipped.
                        if (s.Length == 0)
                        {
                            removeFromReasons.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            removeFromReasons[i] = s;
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Always a dialog, never a notification.
        /// </summary>
        public bool? ShowToothProcessorErrorToUser(bool okCancel, string MainMessageError, string Title)
        {
            return ShowToothProcessorErrorToUser(okCancel, MainMessageError, Title, false);
        }

        /// <summary>
        /// Returns true when Error is false and nothing is shown, the OK choice when okCancel is
        /// set, and null otherwise. Reading Error here can trigger error reporting.
        /// </summary>
        public bool? ShowToothProcessorErrorToUser(bool okCancel, string MainMessageError, string Title, bool asNotification)
        {
            ToothProcessorException Pex = this;
            if (Pex == null || !Pex.Error)
            {
                return true;
            }

            // Working copies: reasons and exceptions are edited below without changing the stored
            // state.
            var reasons = Pex.Reasons.ToList();
            string ExceptionDescription = "";

            var Exceptions = new List<Exception>(Pex.Exceptions);
            // Each block takes one exception type out of the copy, removes its text from the
            // reasons and appends a translated heading with the distinct messages, library names
            // or file names.
            if (Exceptions.Count > 0)
            {
                var encryptionExceptions = ExtractExceptionsOfType<MeshFileIOInvalidEncryptionExceptionDotNet>(Exceptions, reasons);
                if (encryptionExceptions.Count > 0)
                {
                    ExceptionDescription +=
                        ConfigBase.Translation["ErrorLoadingEncryptedFile"] + " :"+Environment.NewLine +
                        string.Join("; ", encryptionExceptions.Select(e => e.Message).Distinct());
                }
                var toothLibExceptions = ExtractExceptionsOfType<ToothLibraryLockedException>(Exceptions, reasons);
                if (toothLibExceptions.Count > 0)
                {
                    ExceptionDescription +=
                        ConfigBase.Translation["ToothLibraryLockedException"] + " :"+Environment.NewLine +
                        string.Join("; ", toothLibExceptions.Select(e => !string.IsNullOrWhiteSpace(e.LibName)? e.LibName : e.FileName).Distinct());
                }
                var attLibExceptions = ExtractExceptionsOfType<AttachmentLibraryLockedException>(Exceptions, reasons);
                if (attLibExceptions.Count > 0)
                {
                    ExceptionDescription +=
                        ConfigBase.Translation["AttachmentLibraryLockedException"] + " :"+Environment.NewLine +
                        string.Join("; ", attLibExceptions.Select(e => !string.IsNullOrWhiteSpace(e.LibName) ? e.LibName : e.FileName).Distinct());
                }
                var fileIOExceptions = ExtractExceptionsOfType<MeshFileIOExceptionDotNet>(Exceptions, reasons);
                if (fileIOExceptions.Count > 0)
                {
                    ExceptionDescription +=
                        ConfigBase.Translation["ErrorLoadingFile"] + " :" +
                        string.Join("; ", fileIOExceptions.Select(e => e.Message).Distinct());
                }

                // Missing prosthetic tooth sets are grouped by identifier in sorted order, with
                // each tooth number listed once. E.g. exceptions for S1 tooth 11, S1 tooth 12 and
                // S2 tooth 21 give one entry for S1 with both teeth and one for S2.
                var prothSetMissingExceptions = ExtractExceptionsOfType<ProstheticToothSetMissingException>(Exceptions, reasons);
                if (prothSetMissingExceptions.Count > 0)
                {
                    var sidsAndTeethMissing = new SortedDictionary<string, List<int>>();
                    var sidsWithWrongVersion = new SortedDictionary<string, KeyValuePair<string, string>>();
                    foreach (var tm in prothSetMissingExceptions)
                    {
                        if (!sidsAndTeethMissing.ContainsKey(tm.UniqueIdentifier))
                            sidsAndTeethMissing[tm.UniqueIdentifier] = new List<int>();
                        if (!sidsAndTeethMissing[tm.UniqueIdentifier].Contains(tm.ToothNumber))
                            sidsAndTeethMissing[tm.UniqueIdentifier].Add(tm.ToothNumber);
                    }
                    // Version mismatches are found by type among the missing-set exceptions; for
                    // an identifier seen more than once, the last found and expected versions are
                    // kept.
                    foreach (var tm in prothSetMissingExceptions)
                    {
                        var tmVersions = tm as ProstheticToothSetVersionMismatchException;
                        if (tmVersions != null)
                        {
                            sidsWithWrongVersion[tmVersions.UniqueIdentifier] =
                                new KeyValuePair<string, string>(tmVersions.FoundVersion, tmVersions.ExpectedVersion);
                        }
                    }

                    {
                        var sidsMissing = "";
                        foreach(var sidMissing in sidsAndTeethMissing.Keys)
                        {
                            sidsMissing += "sid="+sidMissing+" ("+ConfigBase.Translation["Tooth"] +" :" + ToothList.ToothNumbersForDisplay(sidsAndTeethMissing[sidMissing]) + "); ";
                        }
                        ExceptionDescription += ConfigBase.Translation.StringFormat("ProstheticToothSetMissingException", sidsMissing);
                        if (sidsWithWrongVersion.Count > 0)
                        {
                            var sidsWithWrongVersionText = "";
                            foreach (var sidWithWrongVersion in sidsWithWrongVersion.Keys)
                            {
                                sidsWithWrongVersionText +=
                                    "sid=" + sidWithWrongVersion +
                                    " (Version:" + sidsWithWrongVersion[sidWithWrongVersion].Key + "!=" +
                                    sidsWithWrongVersion[sidWithWrongVersion].Value +
                                    "); ";
                            }
                            ExceptionDescription += Environment.NewLine + 
                                ConfigBase.Translation.StringFormat("ProstheticToothSetVersionMismatchException", sidsWithWrongVersionText);
                        }
                    }
                    
                }

                var toothLibLockedExceptions = ExtractExceptionsOfType<ToothLibraryLockedException>(Exceptions, reasons);
                if (toothLibLockedExceptions.Count > 0)
                {
                    ExceptionDescription +=
                        ConfigBase.Translation["LibraryLocked"] + " :" +
                        string.Join("; ", toothLibLockedExceptions.Select(e => "(" + e.LibName + "): " + ApplicationSettings.LibDir_TrimPathIfPossibleForDispayPurposes(e.FileName)).Distinct());
                }

                // File names are shortened for display where the library directory setting allows.
                var toothLibFileNotFound = ExtractExceptionsOfType<ToothLibraryFileNotFoundException>(Exceptions, reasons);
                if (toothLibFileNotFound.Count > 0)
                {
                    ExceptionDescription +=
                        ConfigBase.Translation["ToothLibraryNotFound"] + " :" +
                        string.Join("; ", toothLibFileNotFound.Select(e => ApplicationSettings.LibDir_TrimPathIfPossibleForDispayPurposes(e.FileName)).Distinct());
                }

                var fileNotFound = ExtractExceptionsOfType<System.IO.FileNotFoundException>(Exceptions, reasons);
                if (fileNotFound.Count > 0)
                {
                    ExceptionDescription +=
                        ConfigBase.Translation["ErrorLoadingFile"] + " :" +
                        string.Join("; ", fileNotFound.Select(e => ApplicationSettings.LibDir_TrimPathIfPossibleForDispayPurposes(e.FileName)).Distinct());
                            
                }

                // Out of memory only adds a translated line, with no details.
                if(ExtractExceptionsOfType<OutOfMemoryException>(Exceptions, reasons).Count > 0)
                {
                    ExceptionDescription += ConfigBase.Translation["OutOfMemory"] + Environment.NewLine;
                }
            }

            // Any reason containing extract_tooth_model failed is replaced by its translated text.
            for (int i=0;i<reasons.Count;i++)
            {
                var r = reasons[i];
                if (r !=null && r.Contains("extract_tooth_model failed"))
                {
                    r = ConfigBase.Translation["MultiToothSegmentation.extract_tooth_model_failed"];
                    reasons[i] = r;
                }
            }

            // Distinct reasons, each translated, joined by semicolons and then cleaned of empty
            // leftovers.
            string ExceptionMessage =
                String.Join("; ",reasons.Distinct().Select((r) => { return ConfigBase.Translation[r]; }).ToArray());

            ClearEmptyReason(ref ExceptionMessage);


            // Grouped exception text follows on a new line, or stands alone when no reason text
            // remains.
            if (!string.IsNullOrWhiteSpace(ExceptionDescription))
            {
                if (string.IsNullOrWhiteSpace(ExceptionMessage))
                {
                    ExceptionMessage = ExceptionDescription;
                }
                else
                {
                    ExceptionMessage += Environment.NewLine + ExceptionDescription;
                }
            }

            // Logs the stored reasons untranslated, not the edited working copy.
            ErrorReporting.AddSessionEvent("ShowToothProcessorErrorToUser(" + MainMessageError + "("+string.Join("; ", Pex.Reasons.ToArray())+"))");

            string Teeth = "";
            if (Pex.Teeth.Count > 0)
            {
                // Teeth prefix appears only when teeth were collected.
                Teeth =   ConfigBase.Translation["Teeth"] + "(" + ToothList.ToothNumbersForDisplay(Pex.Teeth,true) + ") :";
            }

            // An empty main key falls back to Error.
            if (string.IsNullOrWhiteSpace(MainMessageError))
                MainMessageError = "Error";

            var mainErrorMessageText = ConfigBase.Translation[MainMessageError];

            // A translation with a {0} placeholder receives the teeth prefix plus details;
            // otherwise they are appended after a colon and a line break.
            if (mainErrorMessageText.Contains("{0}"))
            {
                mainErrorMessageText =
                    ConfigBase.Translation.StringFormat(MainMessageError, Teeth+ExceptionMessage);
            }
            else
            {
                mainErrorMessageText =
                    mainErrorMessageText + ": "+Environment.NewLine+ Teeth + ExceptionMessage;
            }

            // A notification is used only when no OK/Cancel choice is needed; with okCancel the
            // dialog below is shown even if asNotification is set.
            if (asNotification)
            {
                if (okCancel == false)
                {
                    SolverenNotification.Show(
                        mainErrorMessageText,
                        Title,
                        MessageBoxImage.Error);
                    return null;
                }
            }

            var result = SolverenMessageBox.Show(
                mainErrorMessageText,
              Title,
                okCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK, MessageBoxImage.Error);

            // Only an OK/Cancel dialog yields a bool; a plain OK dialog returns null.
            if (okCancel)
                return result == MessageBoxResult.OK;
            return null;

        }
        
    }
    /// <summary>
    /// Every other add overload ends in one of these three overrides, so in this subclass Error
    /// stays false and nothing is traced or logged.
    /// </summary>
    public class ToothProcessorExceptionIgnoreSink:ToothProcessorException
    {
        public override void AddError(string reason, List<Tooth> teeth)
        {}

        public override void AddError(string reason, Tooth tooth)
        {}

        public override void AddErrorException(string reason, System.Exception exc, List<Tooth> teeth)
        {}
    }
}
