/*
 * Holds nullable on/off switches that choose which treatment layers an interactive session shows,
 * plus a list of excluded tooth numbers, and reports changes through INotifyPropertyChanged.
 * Ordinary setters raise one event for each real change. The two Toggle methods and CopyTo write
 * backing fields directly, then raise events tagged with flags, so a listener can recognise a
 * multi-event sequence and skip all but its last event. A disposable counted lock suppresses all
 * events while it is held, and per-toggle counters let handlers see that a toggle is under way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace EvreNor {
	/// <summary>
	/// The event field and both toggle counters are marked NonSerialized, so they are left out of
	/// serialized state; the option values, the excluded list and the lock count are kept.
	/// </summary>
	[Serializable]
	public class TreatmentPlanOptions : INotifyPropertyChanged, ICloneable {

		/// <summary>
		/// Each member is a distinct bit, so several can be OR-ed into one value; Undefined (zero)
		/// means no flag is set, and tests in this file use (flags &amp; X) != 0.
		/// </summary>
		[Flags]
		public enum TreatmentPropertyPropertyChangedFlags {
			Undefined = 0,
			IsFirstEventOfMultiple = (1 << 0),
			IsLastEventOfMultiple =  (1 << 1),
			IsMiddleEventOfMultiple = (1 << 2),
			IsToggleEvent = (1 << 3),
			IsToggleCrownToVeneerEvent = (1 << 4),
			IsToggleVeneerToCrownEvent = (1 << 5),
			IsToggleOrthoToInitialEvent = (1 << 6),
			IsToggleInitialToOrthoEvent = (1 << 7),
			IsUserActivateInitial = (1 << 8),
			IsUserActivateOrtho = (1 << 9),
			IsUserActivateBoth = (1 << 10),
			IsSetAllEvent = (1 << 11),
			SuppressAutomaticVisibility = (1 << 12)
		}

		/// <summary>
		/// The one-argument constructor leaves EventFlags at Undefined, so such an event counts as
		/// a standalone change rather than part of a sequence.
		/// </summary>
		public class TreatmentPropertyPropertyChangedEventArgs : PropertyChangedEventArgs {

			public TreatmentPropertyPropertyChangedEventArgs(string propertyName) : base(propertyName) {

			}

			public TreatmentPropertyPropertyChangedEventArgs(string propertyName, TreatmentPropertyPropertyChangedFlags eventFlags) : base(propertyName) {
				EventFlags = eventFlags;
			}

			public TreatmentPropertyPropertyChangedFlags EventFlags { get; protected set; }

			/// <summary>
			/// The Last bit wins: flags holding both First and Last give true, First or Middle
			/// alone give false, and no position bit gives null. For example, a toggle's second
			/// event carries IsToggleEvent plus IsLastEventOfMultiple and yields true.
			/// </summary>
			public bool? IsLastKnownRaisedEventInCaseOfMultiplePropertyChanged {
				get {
					if((EventFlags & TreatmentPropertyPropertyChangedFlags.IsLastEventOfMultiple) != 0) {
						return true;
					}
					if((EventFlags & (TreatmentPropertyPropertyChangedFlags.IsFirstEventOfMultiple | TreatmentPropertyPropertyChangedFlags.IsMiddleEventOfMultiple)) != 0) {
						return false;
					}
					return null;
				}
			}
			/// <summary>
			/// True only for a first or middle event of a sequence, so a listener can wait for the
			/// last one; standalone events (null) are never skippable.
			/// </summary>
			public bool CanEventArgsBeSkippedBecauseNotIsLastEventOfMultiple() {
				var isLastEventOfMultiple = this.IsLastKnownRaisedEventInCaseOfMultiplePropertyChanged;
				if(isLastEventOfMultiple == null) {
					return false; 
				}
				return !isLastEventOfMultiple.Value;
			}

			/// <summary>
			/// For handlers that only have plain EventArgs: any other args type, and null, fails
			/// the type test and returns false, so the event is treated as one to process.
			/// </summary>
			public static bool CanEventArgsBeSkippedBecauseNotIsLastEventOfMultiple(EventArgs args) {
				if(!(args is TreatmentPropertyPropertyChangedEventArgs)) {
					return false;
				}
				var treatmentOptionsPropertyArgs = args as TreatmentPropertyPropertyChangedEventArgs;
				return treatmentOptionsPropertyArgs.CanEventArgsBeSkippedBecauseNotIsLastEventOfMultiple();
			}

		}

		/// <summary>
		/// Number of live AvoidRaisingEventsLock objects on this instance, changed only through
		/// Interlocked; events are suppressed while it is above zero, and nested locks simply
		/// stack.
		/// </summary>
		private int _AvoidRaisingEventsLockCount;

		/// <summary>
		/// Meant for a using block: construction increments the owner's count and Dispose
		/// decrements it. Clearing _to makes a second Dispose a no-op, and a null owner makes both
		/// steps no-ops.
		/// </summary>
		public class AvoidRaisingEventsLock : IDisposable {
			private TreatmentPlanOptions _to;
			public AvoidRaisingEventsLock(TreatmentPlanOptions to) {
				_to = to;
				if(to != null) {
					Interlocked.Increment(ref to._AvoidRaisingEventsLockCount);
				}
			}
			public void Dispose() {
				var to = _to;
				_to = null;
				if(to != null) {
					Interlocked.Decrement(ref to._AvoidRaisingEventsLockCount);
				}
			}
		}

		public bool AvoidRaisingEvents {
			get {
				return _AvoidRaisingEventsLockCount > 0;
			}
		}

		/// <summary>
		/// While any lock is held, events are dropped, not queued, yet property values still
		/// change; Dispose only decrements the count, so no catch-up event follows release.
		/// </summary>
		public AvoidRaisingEventsLock GetAvoidRaisingEventsLock() {
			return new AvoidRaisingEventsLock(this);
		}

		#region INotifyPropertyChanged

		/// <summary>
		/// The field: target puts NonSerialized on the compiler-generated delegate field, so
		/// subscribers are not serialized along with the options.
		/// </summary>
		[field: NonSerialized()]
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Returns before touching subscribers when locked. Copying the delegate to a local before
		/// the null check keeps an unsubscription between check and call from causing a null
		/// invocation.
		/// </summary>
		public virtual void RaisePropertyChanged(string propertyName) {
			if(AvoidRaisingEvents) {
				return;
			}
			var handler = PropertyChanged;
			if(handler != null) {
				handler(this, new TreatmentPropertyPropertyChangedEventArgs(propertyName));
			}
		}
		/// <summary>
		/// Same path as the overload above, but attaches the given flags; the toggle, copy and
		/// special-flag setters use this one.
		/// </summary>
		public virtual void RaisePropertyChanged(string propertyName, TreatmentPropertyPropertyChangedFlags eventFlags) {
			if(AvoidRaisingEvents) {
				return;
			}
			var handler = PropertyChanged;
			if(handler != null) {
				handler(this, new TreatmentPropertyPropertyChangedEventArgs(propertyName, eventFlags));
			}
		}

		#endregion

		#region ICloneable

		/// <summary>
		/// The new instance has no subscribers yet, so the event raised inside SetFrom reaches no
		/// one; the excluded list is duplicated, not shared.
		/// </summary>
		public TreatmentPlanOptions Clone() {
			var clone = new TreatmentPlanOptions();
			clone.SetFrom(this);
			return clone;
		}
		object ICloneable.Clone() {
			return Clone();
		}
		/// <summary>
		/// A freshly constructed instance has every option null and no excluded list, so this
		/// clears everything and, unless raiseEvents is false, raises a single set-all event.
		/// </summary>
		public void SetToDefaults(bool raiseEvents = true) {
			SetFrom(new TreatmentPlanOptions(), raiseEvents);
		}

		/// <summary>
		/// Self-assignment returns before the null check, so SetFrom(this) never throws; the work
		/// is delegated to CopyTo on the source, with the direction reversed.
		/// </summary>
		public void SetFrom(TreatmentPlanOptions from, bool raiseEvents = true) {
			if(ReferenceEquals(this, from)) {
				return;
			}
			if(from == null) {
				throw new ArgumentNullException("from");
			}
			from.CopyTo(this, raiseEvents);
		}

		public void CopyTo(TreatmentPlanOptions to, bool raiseEvents = true) {
			if(ReferenceEquals(this, to)) {
				return;
			}
			if(to == null) {
				throw new ArgumentNullException("to");
			}
			// Backing fields are assigned directly, bypassing the setters, so no per-property
			// events fire and the one event at the end stands for all of them; the toggle counters
			// are not copied.
			to.interactiveSessionIncludeRestorations = interactiveSessionIncludeRestorations;
			to.interactiveSessionIncludeVeneer = interactiveSessionIncludeVeneer;
			to.interactiveSessionIncludeCrown = interactiveSessionIncludeCrown;
			to.interactiveSessionIncludeOrthoPlans = interactiveSessionIncludeOrthoPlans;
			to.interactiveSessionIncludeInitialSituation = interactiveSessionIncludeInitialSituation;
			to.interactiveSessionIncludeVirtualGingiva = interactiveSessionIncludeVirtualGingiva;
			to.interactiveSessionIncludeToothMassLossRelated = interactiveSessionIncludeToothMassLossRelated;
			to.interactiveSessionTryShowFinalOutcomeOnly = interactiveSessionTryShowFinalOutcomeOnly;
			// A null list stays null and a non-null one is duplicated, so later edits to either
			// instance's list do not reach the other.
			if(_ToothNumbersExcluded == null) {
				to._ToothNumbersExcluded = null;
			} else {
				to._ToothNumbersExcluded = new List<int>(_ToothNumbersExcluded);
			}
			if(raiseEvents) {
				// A null property name is the INotifyPropertyChanged convention for "all
				// properties changed"; IsLastEventOfMultiple makes
				// CanEventArgsBeSkippedBecauseNotIsLastEventOfMultiple return false, so listeners
				// act on it.
				to.RaisePropertyChanged(null, TreatmentPropertyPropertyChangedFlags.IsLastEventOfMultiple | TreatmentPropertyPropertyChangedFlags.IsSetAllEvent);
			}
		}

		#endregion

		#region InteractiveSessionIncludeRestorations
		/// <summary>
		/// Null is kept distinct from false in storage; the toggles read null as false when
		/// choosing a branch.
		/// </summary>
		private bool? interactiveSessionIncludeRestorations;
		public bool? InteractiveSessionIncludeRestorations {
			get {
				return interactiveSessionIncludeRestorations;
			}
			set {
				var re = interactiveSessionIncludeRestorations;
				// Lifted != on bool? treats null, false and true as three different values, so
				// changing null to false raises an event, while setting false twice raises one
				// only the first time.
				if(re != value) {
					interactiveSessionIncludeRestorations = value;
					RaisePropertyChanged("InteractiveSessionIncludeRestorations");
				}
			}
		}

		#endregion

		#region InteractiveSessionIncludeVeneer
		private bool? interactiveSessionIncludeVeneer;
		public bool? InteractiveSessionIncludeVeneer {
			get {
				return interactiveSessionIncludeVeneer;
			}
			set {
				var re = interactiveSessionIncludeVeneer;
				if(re != value) {
					interactiveSessionIncludeVeneer = value;
					RaisePropertyChanged("InteractiveSessionIncludeVeneer");
				}
			}
		}

		#endregion

		#region InteractiveSessionIncludeCrown
		private bool? interactiveSessionIncludeCrown;
		public bool? InteractiveSessionIncludeCrown {
			get {
				return interactiveSessionIncludeCrown;
			}
			set {
				var re = interactiveSessionIncludeCrown;
				if(re != value) {
					interactiveSessionIncludeCrown = value;
					RaisePropertyChanged("InteractiveSessionIncludeCrown");
				}
			}
		}

		#endregion

		#region Toggle_InteractiveSessionIncludeCrownVsVeneer
		/// <summary>
		/// A count rather than a bool, so a toggle started again from a handler or the callback
		/// keeps it above zero until the outermost call finishes.
		/// </summary>
		[NonSerialized()]
		private int _Toggle_InteractiveSessionIncludeCrownVsVeneerIsRunning;
		/// <summary>
		/// Always sets exactly one of crown or veneer to true and the other to false by writing the
		/// fields directly, then runs the optional callback and raises a two-event sequence, even
		/// when neither value actually changed.
		/// </summary>
		public void Toggle_InteractiveSessionIncludeCrownVsVeneer(
			bool? forceCrownsInsteadOfVeneersOrNullForAutoDetect = null,
			Action runThisActionBeforeRaisePropertyChangedEvents = null,
			TreatmentPropertyPropertyChangedFlags eventFlags = TreatmentPropertyPropertyChangedFlags.Undefined
		) {
			try {
				++_Toggle_InteractiveSessionIncludeCrownVsVeneerIsRunning;
				// Every event from this call carries IsToggleEvent, plus the direction bit chosen
				// below.
				eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleEvent;
				// With force null: both false or null gives crown, crown on (even if veneer is
				// also on) gives veneer, and only veneer on gives crown. Force true always gives
				// crown; force false gives veneer unless both start off, in which case this first
				// branch picks crown.
				if((!(interactiveSessionIncludeCrown ?? false) && !(interactiveSessionIncludeVeneer ?? false)) || (forceCrownsInsteadOfVeneersOrNullForAutoDetect ?? false)) {
					interactiveSessionIncludeCrown = true;
					interactiveSessionIncludeVeneer = false;
					eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleVeneerToCrownEvent;
				} else if((interactiveSessionIncludeCrown ?? false) || !(forceCrownsInsteadOfVeneersOrNullForAutoDetect ?? true)) {
					interactiveSessionIncludeVeneer = true;
					interactiveSessionIncludeCrown = false;
					eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleCrownToVeneerEvent;
				} else if((interactiveSessionIncludeVeneer ?? false) || (forceCrownsInsteadOfVeneersOrNullForAutoDetect ?? false)) {
					interactiveSessionIncludeVeneer = false;
					interactiveSessionIncludeCrown = true; 
					eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleVeneerToCrownEvent;
				}
				// The callback runs after both fields hold their new values but before any
				// listener is notified, so it can bring related state in line first.
				if(runThisActionBeforeRaisePropertyChangedEvents != null) {
					runThisActionBeforeRaisePropertyChangedEvents();
				}
				// The veneer event sits in a finally, so the last-of-sequence event is still
				// raised when a handler of the first event throws.
				try {
					RaisePropertyChanged(
						"InteractiveSessionIncludeCrown",
						eventFlags | TreatmentPropertyPropertyChangedFlags.IsFirstEventOfMultiple);
				} finally {
					RaisePropertyChanged(
						"InteractiveSessionIncludeVeneer",
						eventFlags | TreatmentPropertyPropertyChangedFlags.IsLastEventOfMultiple);
				}
			} finally {
				// Decrementing in the outer finally keeps the counter balanced even if the
				// callback or a handler throws.
				--_Toggle_InteractiveSessionIncludeCrownVsVeneerIsRunning;
			}
		}
		/// <summary>
		/// True while any call is inside the toggle, including while its events are being handled.
		/// </summary>
		public bool Toggle_InteractiveSessionIncludeCrownVsVeneerIsRunning {
			get {
				return _Toggle_InteractiveSessionIncludeCrownVsVeneerIsRunning > 0;
			}
		}

		#endregion

		#region InteractiveSessionIncludeOrthoPlans
		private bool? interactiveSessionIncludeOrthoPlans;
		public bool? InteractiveSessionIncludeOrthoPlans {
			get {
				return interactiveSessionIncludeOrthoPlans;
			}
			set {
				var re = interactiveSessionIncludeOrthoPlans;
				if(re != value) {
					interactiveSessionIncludeOrthoPlans = value;
					RaisePropertyChanged("InteractiveSessionIncludeOrthoPlans");
				}
			}
		}
		/// <summary>
		/// Writes without comparing, and raises only when asked but then even if the value is
		/// unchanged, using the caller's flags and no position bits unless passed in.
		/// </summary>
		public void SetInteractiveSessionIncludeOrthoPlansWithSpecialEventFlags(bool? value, bool raisePropertyChanged, TreatmentPropertyPropertyChangedFlags eventFlags = TreatmentPropertyPropertyChangedFlags.Undefined) {
			interactiveSessionIncludeOrthoPlans = value;
			if(raisePropertyChanged) {
				RaisePropertyChanged("InteractiveSessionIncludeOrthoPlans", eventFlags);
			}
		}
		#endregion

		#region InteractiveSessionIncludeInitialSituation
		private bool? interactiveSessionIncludeInitialSituation;
		public bool? InteractiveSessionIncludeInitialSituation {
			get {
				return interactiveSessionIncludeInitialSituation;
			}
			set {
				var re = interactiveSessionIncludeInitialSituation;
				if(re != value) {
					interactiveSessionIncludeInitialSituation = value;
					RaisePropertyChanged("InteractiveSessionIncludeInitialSituation");
				}
			}
		}
		public void SetInteractiveSessionIncludeInitialSituationWithSpecialEventFlags(bool? value, bool raisePropertyChanged, TreatmentPropertyPropertyChangedFlags eventFlags = TreatmentPropertyPropertyChangedFlags.Undefined) {
			interactiveSessionIncludeInitialSituation = value;
			if(raisePropertyChanged) {
				RaisePropertyChanged("InteractiveSessionIncludeInitialSituation", eventFlags);
			}
		}
		/// <summary>
		/// Both fields are set before either event, so a handler of the first event already sees
		/// both new values; both events carry the same caller flags.
		/// </summary>
		public void SetInteractiveSessionIncludeInitialAndOrthoSituationWithSpecialEventFlags(bool? valueInitial, bool? valueOrtho, bool raisePropertyChanged, TreatmentPropertyPropertyChangedFlags eventFlags = TreatmentPropertyPropertyChangedFlags.Undefined) {
			interactiveSessionIncludeInitialSituation = valueInitial;
			interactiveSessionIncludeOrthoPlans = valueOrtho;
			if(raisePropertyChanged) {
				RaisePropertyChanged("InteractiveSessionIncludeInitialSituation", eventFlags);
				RaisePropertyChanged("InteractiveSessionIncludeOrthoPlans", eventFlags);
			}
		}

		#endregion

		#region Toggle_IncludeOrthoPlanVsIncludeInitialSituation
		[NonSerialized()]
		private int _Toggle_IncludeOrthoPlanVsIncludeInitialSituationIsRunning;
		/// <summary>
		/// Mirrors the crown/veneer toggle with Initial in crown's role. With force null: both off
		/// gives initial, initial on gives ortho, and only ortho on gives initial. Force false
		/// always gives initial; force true gives ortho unless both start off. Unlike the other
		/// toggle, the force argument is required.
		/// </summary>
		public void Toggle_IncludeOrthoPlanVsIncludeInitialSituation(
			bool? forceOrthoInsteadOfInitialOrNullForAutoDetect, 
			Action runThisActionBeforeRaisePropertyChangedEvents = null,
			TreatmentPropertyPropertyChangedFlags eventFlags = TreatmentPropertyPropertyChangedFlags.Undefined
		) {
			try {
				++_Toggle_IncludeOrthoPlanVsIncludeInitialSituationIsRunning;

				eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleEvent;

				if((!(interactiveSessionIncludeInitialSituation ?? false) && !(interactiveSessionIncludeOrthoPlans ?? false)) || !(forceOrthoInsteadOfInitialOrNullForAutoDetect ?? true)) {
					interactiveSessionIncludeInitialSituation = true;
					interactiveSessionIncludeOrthoPlans = false;
					eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleOrthoToInitialEvent;
				} else if((interactiveSessionIncludeInitialSituation ?? false) || (forceOrthoInsteadOfInitialOrNullForAutoDetect ?? false)) {
					interactiveSessionIncludeOrthoPlans = true;
					interactiveSessionIncludeInitialSituation = false;
					eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleInitialToOrthoEvent;
				} else if((interactiveSessionIncludeOrthoPlans ?? false) || !(forceOrthoInsteadOfInitialOrNullForAutoDetect ?? true)) {
						interactiveSessionIncludeOrthoPlans = false;
						interactiveSessionIncludeInitialSituation = true;
						eventFlags |= TreatmentPropertyPropertyChangedFlags.IsToggleOrthoToInitialEvent;
				}
				if(runThisActionBeforeRaisePropertyChangedEvents != null) {
					runThisActionBeforeRaisePropertyChangedEvents();
				}
				// The initial-situation event goes first and the ortho event last, inside finally,
				// matching the sequence order of the crown/veneer toggle.
				try {
					RaisePropertyChanged(
						"InteractiveSessionIncludeInitialSituation",
						eventFlags | TreatmentPropertyPropertyChangedFlags.IsFirstEventOfMultiple);
				} finally {
					RaisePropertyChanged(
						"InteractiveSessionIncludeOrthoPlans",
						eventFlags | TreatmentPropertyPropertyChangedFlags.IsLastEventOfMultiple);
				}
			} finally {
				--_Toggle_IncludeOrthoPlanVsIncludeInitialSituationIsRunning;
			}
		}
		public bool Toggle_IncludeOrthoPlanVsIncludeInitialSituationIsRunning {
			get {
				return _Toggle_IncludeOrthoPlanVsIncludeInitialSituationIsRunning > 0;
			}
		}
		#endregion

		#region InteractiveSessionIncludeVirtualGingiva
		private bool? interactiveSessionIncludeVirtualGingiva;
		public bool? InteractiveSessionIncludeVirtualGingiva {
			get {
				return interactiveSessionIncludeVirtualGingiva;
			}
			set {
				var re = interactiveSessionIncludeVirtualGingiva;
				if(re != value) {
					interactiveSessionIncludeVirtualGingiva = value;
					RaisePropertyChanged("InteractiveSessionIncludeVirtualGingiva");
				}
			}
		}

		#endregion

		#region InteractiveSessionIncludeToothMassLossRelated		
		private bool? interactiveSessionIncludeToothMassLossRelated;
		public bool? InteractiveSessionIncludeToothMassLossRelated {
			get {
				return interactiveSessionIncludeToothMassLossRelated;
			}
			set {
				var re = interactiveSessionIncludeToothMassLossRelated;
				if(re != value) {
					interactiveSessionIncludeToothMassLossRelated = value;
					RaisePropertyChanged("InteractiveSessionIncludeToothMassLossRelated");
				}
			}
		}
		#endregion

		#region InteractiveSessionTryShowFinalOutcomeOnly		
		private bool? interactiveSessionTryShowFinalOutcomeOnly;
		public bool? InteractiveSessionTryShowFinalOutcomeOnly {
			get {
				return interactiveSessionTryShowFinalOutcomeOnly;
			}
			set {
				var re = interactiveSessionTryShowFinalOutcomeOnly;
				if(re != value) {
					interactiveSessionTryShowFinalOutcomeOnly = value;
					RaisePropertyChanged("InteractiveSessionTryShowFinalOutcomeOnly");
				}
			}
		}
		#endregion

		#region ToothNumbersExcluded		
		private List<int> _ToothNumbersExcluded;
		/// <summary>
		/// The getter returns the live list, not a copy, so edits made through it change the
		/// options without raising any event.
		/// </summary>
		public ICollection<int> ToothNumbersExcluded {
			get {
				return _ToothNumbersExcluded;
			}
			set {
				var prev = _ToothNumbersExcluded;
				if(value != null) {
					_ToothNumbersExcluded = new List<int>(value);
					// SequenceEqual is order-sensitive: replacing {11, 12} with {12, 11} raises an
					// event, an equal list in the same order does not, and replacing null with an
					// empty list does.
					if(prev == null || !prev.SequenceEqual(_ToothNumbersExcluded)) {
						RaisePropertyChanged("ToothNumbersExcluded");
					}
				} else {
					_ToothNumbersExcluded = null;
					// Setting null raises an event only if a list was present before.
					if(prev != null) {
						RaisePropertyChanged("ToothNumbersExcluded");
					}
				}
			}
		}
		#endregion

		public override string ToString() {
			return ToString(false);
		}
		/// <summary>
		/// With includeStateChanges, appends markers only for toggles or a lock that are currently
		/// active. With includeThisArgs, appends a description of the event args.
		/// </summary>
		public string ToString(bool includeStateChanges, EventArgs includeThisArgs = null) {
			var x = this;
			if(x == null) {
				return "null";
			}
			var str = $"Initial={x.InteractiveSessionIncludeInitialSituation}, Ortho={x.InteractiveSessionIncludeOrthoPlans}, Crown={x.InteractiveSessionIncludeCrown}, Veneer={x.InteractiveSessionIncludeVeneer}, Restos={x.InteractiveSessionIncludeRestorations}, ToothMass={x.InteractiveSessionIncludeToothMassLossRelated}, Gingiva={x.InteractiveSessionIncludeVirtualGingiva}, FinalOutcomeOnly={x.InteractiveSessionTryShowFinalOutcomeOnly}";
			if(includeStateChanges) {
				if(x.Toggle_IncludeOrthoPlanVsIncludeInitialSituationIsRunning) {
					str += $", IsTogglingInitialOrtho={x.Toggle_IncludeOrthoPlanVsIncludeInitialSituationIsRunning}";
				}
				if(x.Toggle_InteractiveSessionIncludeCrownVsVeneerIsRunning) {
					str += $", IsTogglingCrownVeneer={x.Toggle_InteractiveSessionIncludeCrownVsVeneerIsRunning}";
				}
				if(x.AvoidRaisingEvents) {
					str += $", AvoidRaisingEvents={x.AvoidRaisingEvents}";
				}
			}
			if(includeThisArgs != null) {
				var ta = includeThisArgs as TreatmentPropertyPropertyChangedEventArgs;
				var a = includeThisArgs as PropertyChangedEventArgs;
				if(ta != null) {
					// Any non-last event of a sequence (first or middle) is labelled FirstEvent;
					// events without position bits get the plain label.
					var isLastKnownRaisedEvent = ta.IsLastKnownRaisedEventInCaseOfMultiplePropertyChanged;
					if(isLastKnownRaisedEvent != null) {
						if(isLastKnownRaisedEvent.Value) {
							str += $", TreatmentPropertyChangedEventArgsLastEvent(Name={a.PropertyName}, Flags={ta.EventFlags.ToString()})";
						} else {
							str += $", TreatmentPropertyChangedEventArgsFirstEvent(Name={a.PropertyName}, Flags={ta.EventFlags.ToString()})";
						}
					} else {
						str += $", TreatmentPropertyChangedEventArgs(Name={a.PropertyName}, Flags={ta.EventFlags.ToString()})";
					}
				} else if(a != null) {
					str += ", PropertyChangedEventArgs(Name=" + a.PropertyName + ")";
				} else {
					str += $", EventArgs({a})";
				}
			}
			return str;
		}
	}
}
