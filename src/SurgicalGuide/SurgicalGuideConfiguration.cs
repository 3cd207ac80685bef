/*
 * Gathers a sleeve, a surgical kit, a drill protocol and the loaded tissue punch, drill, implant
 * driver and drill handle for one surgical guide. The Drill and DrillHandle getters return the
 * stored component or ask the kit for a compatible one, while the TissuePunch and ImplantDriver
 * getters always return the stored field. UpdateToolAndHandleInScene pairs each stored field with
 * its getter's result, detaches replaced components from the tooth and updates the new ones.
 * GetPreviewPartInfos builds a type-to-PartInfo map from the selected components and then from a
 * chain of fallbacks. After deserialization two steps, in a fixed order, fill SurgicalKitData and
 * the stored drill and handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DentalBaseDotNet;
using DentalBaseExtensions;
using EvreNor.LibraryPartInfoNS;
using EvreNor.SceneAccess;

namespace EvreNor.SurgicalGuide
{
	[Serializable]
    public class SurgicalGuideConfiguration
	{
		/// <summary>
		/// Filled once by the static constructor and read by reflection in
		/// GetPartInfosOfAllSelectedComponents and as the initial dictionary capacity.
		/// </summary>
		private static readonly List<PropertyInfo> _allComponentProperties;


		private TissuePunch _loadedTissuePunch;
		private Drill _loadedDrill;
		private ImplantDriver _loadedImplantDriver;
		private DrillHandle _loadedDrillHandle;

		public Sleeve Sleeve { get; set; }

		#region Drill Protocol
		private DrillProtocol _drillProtocol;

		public string SurgicalKitKeyword => SurgicalKitData?.KitKeyword;

		public Kit SurgicalKitData { get; set; }

		public TissuePunch TissuePunch
		{
			get
			{
				var identifier = DrillProtocol?.CurrentProtocolStep?.TissuePunchIdentifier;

				// Only checks consistency with the protocol step, and only when Viewer.CustomerID
				// is 0; the stored field is returned whatever the outcome.
				if (_loadedTissuePunch != null && identifier != null && Viewer.CustomerID == 0)
					Trace.Assert(string.Equals(identifier, _loadedTissuePunch.CAMDescriptorForSelected), "The tissue punch from the selected protocol doesn't match with the one from the backing field");

				return _loadedTissuePunch;
			}
			set => _loadedTissuePunch = value;
		}

		public Drill Drill
		{
			get
			{
				// With a protocol set, only the stored drill is returned, even when it is null;
				// the kit lookup below never runs.
				if (DrillProtocol != null)
				{
					var identifier = DrillProtocol.CurrentProtocolStep?.DrillIdentifier;

					if (_loadedDrill != null && identifier != null && Viewer.CustomerID == 0)
						Trace.Assert(string.Equals(identifier, _loadedDrill.CAMDescriptorForSelected), "The drill from the selected protocol doesn't match with the one from the backing field");

					return _loadedDrill;
				}

				// Without a protocol the stored drill is kept while its DrillLengthKeyword equals
				// the sleeve position's; e.g. stored "A" and sleeve "A" returns the stored drill,
				// while sleeve "B" falls through to the kit lookup.
				if (_loadedDrill != null && SurgicalKitData != null && Sleeve?.SleevePosition != null && Sleeve.SleevePosition.DrillLengthKeyword == _loadedDrill.DrillLengthKeyword)
					return _loadedDrill;

				return SurgicalKitData?.HasDrills == true && Sleeve?.SleevePosition?.DrillLengthKeywordSpecified == true ? SurgicalKitData.GetCompatibleDrill(Sleeve) : null;
			}
			set => _loadedDrill = value;
		}

		public ImplantDriver ImplantDriver
		{
			get
			{
				string identifier = DrillProtocol?.CurrentProtocolStep?.ImplantDriverIdentifier;
				// Unlike the other getters, this compares the descriptor of the step's own
				// ImplantDriver instead of the step's identifier string.
				if (_loadedImplantDriver != null && identifier != null && Viewer.CustomerID == 0)
					Trace.Assert(string.Equals(DrillProtocol?.CurrentProtocolStep?.ImplantDriver?.CAMDescriptorForSelected, _loadedImplantDriver.CAMDescriptorForSelected), "The implant driver from the selected protocol doesn't match with the one from the backing field");

				return _loadedImplantDriver;
			}
			set => _loadedImplantDriver = value;
		}

		public DrillHandle DrillHandle
		{
			get
			{
				if (DrillProtocol != null)
				{
					var identifier = DrillProtocol.CurrentProtocolStep?.DrillHandleIdentifier;

					if (_loadedDrillHandle != null && identifier != null && Viewer.CustomerID == 0)
						Trace.Assert(string.Equals(identifier, _loadedDrillHandle.CAMDescriptorForSelected), "The drill handle from the selected protocol doesn't match with the one from the backing field");

					return _loadedDrillHandle;
				}

				if (_loadedDrillHandle != null && SurgicalKitData != null && Sleeve?.SleevePosition != null && Sleeve.SleevePosition.DrillHandleKeyword == _loadedDrillHandle.DrillHandleKeyword)
					return _loadedDrillHandle;

				// This requires only a non-null DrillHandleKeyword, whereas the drill path
				// requires DrillLengthKeywordSpecified.
				return SurgicalKitData?.HasHandles == true && Sleeve?.SleevePosition?.DrillHandleKeyword != null ? SurgicalKitData.GetCompatibleHandle(Sleeve) : null;
			}
			set => _loadedDrillHandle = value;
		}

		public DrillProtocol DrillProtocol
		{
			get => _drillProtocol;
			set => _drillProtocol = value;
		}

		private string SurgicalKit { get; set; }
		private List<Drill> Drills { set; get; }
		#endregion


		/// <summary>
		/// MemberwiseClone copies references, so the clone shares its Sleeve, kit, protocol and
		/// loaded components with the original.
		/// </summary>
		public SurgicalGuideConfiguration CloneShallow()
		{
			return MemberwiseClone() as SurgicalGuideConfiguration;
		}

		public void UpdateToolAndHandleInScene()
		{
			// Each pair is (stored field, getter result); the two differ only when a getter
			// substitutes a kit component, which can happen for Drill and DrillHandle but not for
			// TissuePunch or ImplantDriver.
			var kitComponents = new List<Tuple<ISurgicalKitComponent, ISurgicalKitComponent>>()
			{
				new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedDrillHandle, DrillHandle),
                new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedDrill, Drill),
                new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedTissuePunch, TissuePunch),
                new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedImplantDriver, ImplantDriver)
            };

			var tooth = Sleeve?.Tooth;
			// With no tooth there is nothing to update, so replaced components are only detached.
			if (tooth == null)
			{
				foreach (var (oldKitComponent, newKitComponent) in kitComponents)
				{
					if (oldKitComponent is ILibraryDataForDentalScene oldLibraryObject && !ReferenceEquals(oldKitComponent, newKitComponent))
						oldLibraryObject.RemoveFromTooth();
				}

				return;
			}
			
			// The using declaration restores the backed-up tooth part visibility when the method
			// returns, after every pair has been processed.
			using var _ = new BackUpPartVisibility(kitComponents, tooth);

			foreach (var (oldKitComponent, newKitComponent) in kitComponents)
			{
				if (oldKitComponent is ILibraryDataForDentalScene oldLibraryObject && !ReferenceEquals(oldKitComponent, newKitComponent))
					oldLibraryObject.RemoveFromTooth();

				// Detaching the old component comes first so the new one is attached to a tooth
				// already cleared of the replaced part.
				newKitComponent?.UpdateComponent(oldKitComponent, tooth);
			}
		}

		public Dictionary<Type, PartInfo> GetPreviewPartInfos(ImplantConfig implantConfig, bool alsoOfTheImplant)
		{
			// Null is returned only when both Sleeve and kit are missing; with just one of them
			// the caller gets the selected components alone.
			if (Sleeve == null && SurgicalKitData == null)
				return null;

			var partInfosOfManipulatedKitComponents = new Dictionary<Type, PartInfo>(_allComponentProperties.Count);

			// When alsoOfTheImplant is true and an implant config is given the expectation rises
			// to 3; e.g. if the selected components add only two entries, 2 < 3, so the fallbacks
			// below run.
			int atLeastExpectedNoOfDevices = 2; // sleeve, tooth

			if (alsoOfTheImplant && implantConfig != null)
			{
				partInfosOfManipulatedKitComponents.Add(typeof(ImplantConfig), implantConfig.GetPreviewPartInfo());
				atLeastExpectedNoOfDevices++;
			}

			GetPartInfosOfAllSelectedComponents(partInfosOfManipulatedKitComponents);
			// Keys are runtime types and Dictionary.Add throws on a key already present, so each
			// fallback must add types the selected components did not.
			if (partInfosOfManipulatedKitComponents.Count >= atLeastExpectedNoOfDevices || Sleeve == null || SurgicalKitData == null)
				return partInfosOfManipulatedKitComponents;

			if (DrillProtocol?.CurrentProtocolStep != null)
                return GetPartInfosOfKitComponentsFromDrillProtocol(partInfosOfManipulatedKitComponents);
            
			if (SurgicalKitData.IsGenericKit)
				return partInfosOfManipulatedKitComponents;
            
			// First() inside the helper throws on an empty Drills sequence; this branch is entered
			// only when HasDrills is true.
			if (Sleeve.IsUniversal.GetValueOrDefault() && SurgicalKitData?.HasDrills == true)
				return GetPartInfoOfFirstDrillOfTheSelectedKit(partInfosOfManipulatedKitComponents);

			if (implantConfig == null)
				return partInfosOfManipulatedKitComponents;
            
			if (Sleeve.CompatibleKitsSpecified && SurgicalKitData != null)
				return GetPartInfosOfKitComponentsFromFirstCompatibleImplant(implantConfig, partInfosOfManipulatedKitComponents);

			// Reaching this point with a sleeve, a kit and an implant config means none of the
			// fallbacks applied; the assert runs only when Viewer.CustomerID is 0.
			if (Viewer.CustomerID == 0)
				Trace.Assert(false, "We are missing a case in GetPreviewPartInfos");
            
			return partInfosOfManipulatedKitComponents;
		}

		private void GetPartInfosOfAllSelectedComponents(Dictionary<Type, PartInfo> dict)
		{
			foreach (var prop in _allComponentProperties)
			{
				// Reading through the getters means the Drill and DrillHandle kit fallbacks apply
				// here as well.
				var obj = prop.GetValue(this) as ILibraryDataForDentalScene;
				var partInfo = obj?.GetPreviewPartInfo();
				if (partInfo != null)
					dict.Add(obj.GetType(), partInfo);
			}
		}
		
		private Dictionary<Type, PartInfo> GetPartInfosOfKitComponentsFromDrillProtocol(Dictionary<Type, PartInfo> dict)
		{
			var components = DrillProtocol.CurrentProtocolStep?.Parts;
			if (components == null)
				return dict;

			foreach (var component in components)
			{
				var obj = component as ILibraryDataForDentalScene;
				var partInfo = obj?.GetPreviewPartInfo();
				if (partInfo != null)
					dict.Add(obj.GetType(), partInfo);
			}
			return dict;
		}
		
		private Dictionary<Type, PartInfo> GetPartInfoOfFirstDrillOfTheSelectedKit(Dictionary<Type, PartInfo> dict)
		{
            Drill firstDrill = SurgicalKitData.Drills.First();

            if (firstDrill?.GetPreviewPartInfo() != null)
                dict.Add(typeof(Drill), firstDrill.GetPreviewPartInfo());

            return dict;
        }
		
		private Dictionary<Type, PartInfo> GetPartInfosOfKitComponentsFromFirstCompatibleImplant(ImplantConfig implantConfig, Dictionary<Type, PartInfo> dict)
		{
            // Only the first position property of the compatible implant is used to choose both
            // the drill and the handle.
            var firstCompatibleImplant = Sleeve.GetCompatibleImplant(SurgicalKitKeyword, implantConfig)?.PositionProperties?.FirstOrDefault();
            if (firstCompatibleImplant == null)
                return dict;

            var partInfo = SurgicalKitData.GetCompatibleDrill(Sleeve, implantConfig, firstCompatibleImplant)?.GetPreviewPartInfo();
            if (partInfo != null)
                dict.Add(typeof(Drill), partInfo);

            partInfo = SurgicalKitData.GetCompatibleHandle(Sleeve, implantConfig, firstCompatibleImplant)?.GetPreviewPartInfo();
            if (partInfo != null)
                dict.Add(typeof(DrillHandle), partInfo);

            return dict;
        }

		static SurgicalGuideConfiguration()
		{
			// Type.GetProperties() without flags returns public properties, which includes static
			// ones; DrillProtocol-typed properties are left out even when they implement the
			// interface.
			_allComponentProperties = typeof(SurgicalGuideConfiguration).GetProperties().Where(prop => typeof(ILibraryDataForDentalScene).IsAssignableFrom(prop.PropertyType) && prop.PropertyType != typeof(DrillProtocol)).ToList();
		}

		/// <summary>
		/// The serializer calls this after the object graph is deserialized, so every stored member
		/// is available here.
		/// </summary>
		[OnDeserialized]
		protected void OnDeserialized(StreamingContext context)
		{
			// This step must run first: it may create SurgicalKitData, which the second step needs
			// before it does anything.
			HandleDeserializationForScenesSavedWithVersionsOlderThanGalway();
            HandleDeserializationForScenesSavedWithVersionsOlderThanRijeka();
		}

		private void HandleDeserializationForScenesSavedWithVersionsOlderThanGalway()
        {
			// Runs only when the kit object is absent but the private SurgicalKit string holds a
			// value.
			if (SurgicalKitData != null || string.IsNullOrWhiteSpace(SurgicalKit)) // the 'Drill Protocol' was already deserialized correctly
				return;

			// Name and keyword come from the first drill when Drills has any entries; otherwise
			// the SurgicalKit string is used for both.
			var kitName = Drills != null && Drills.Count > 0 ? Drills[0].KitName : SurgicalKit;
			var kitKeyword = Drills != null && Drills.Count > 0 ? Drills[0].KitKeyword : SurgicalKit;
			SurgicalKitData = new Kit { KitName = kitName, KitKeyword = kitKeyword, Drills = Drills };
			
			SurgicalKit = null; // for backwards compatibility
			Drills = null; // For backwards compatibility
		}

		private void HandleDeserializationForScenesSavedWithVersionsOlderThanRijeka()
        {
			if (SurgicalKitData == null) // we only have to consider drills and drill handles that were stored globally on the sleeve
				return;

			// Storing the getter results fixes any kit-derived drill or handle into the backing
			// fields, so later reads return them directly.
			_loadedDrill = Drill;
			_loadedDrillHandle = DrillHandle;
			var sleeveTooth = Sleeve?.Tooth;
			if (sleeveTooth == null)
				return;

			if (_loadedDrill != null)
				_loadedDrill.Tooth = sleeveTooth;

			if (_loadedDrillHandle != null)
				_loadedDrillHandle.Tooth = sleeveTooth;
        }

		private class BackUpPartVisibility : IDisposable
		{
			/// <summary>
			/// Maps each affected tooth part type to its visibility and opacity, filled by
			/// BackupPartVisibility through a ref argument.
			/// </summary>
			private readonly Dictionary<ToothPartType, Tuple<bool, double>> _partVisibilityBackups;
			private readonly Tooth _tooth;

			public BackUpPartVisibility(List<Tuple<ISurgicalKitComponent, ISurgicalKitComponent>> kitComponents, Tooth tooth)
			{
				_partVisibilityBackups = new Dictionary<ToothPartType, Tuple<bool, double>>();
				_tooth = tooth;

				foreach (var (oldKitComponents, newKitComponents) in kitComponents)
				{
					// Only old components that are about to be replaced get their tooth part
					// states backed up.
					if (oldKitComponents != null && !ReferenceEquals(oldKitComponents, newKitComponents) && oldKitComponents is ILibraryDataForDentalScene libraryObject)
						libraryObject.BackupPartVisibility(_tooth, ref _partVisibilityBackups);
				}
			}

			public void Dispose()
			{
				foreach (var partInfo in _partVisibilityBackups)
				{
					var toothPart = _tooth[partInfo.Key];
					// Part types that the tooth indexer no longer yields are skipped instead of
					// restored.
					if (toothPart == null)
						continue;

					(bool visible, double opacity) = partInfo.Value;
					toothPart.Visible = visible;
					toothPart.Opacity = opacity;
				}
			}
		}
	}
}
