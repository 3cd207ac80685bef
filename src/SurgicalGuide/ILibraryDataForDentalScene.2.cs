using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using welnodor;
using DentalConfig;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.SurgicalGuide
{
	/// <summary>
	/// LibraryData will be used a common base for data that gets exchanged between the library and the designer.
	/// </summary>
	public interface ILibraryDataForDentalScene :
		DentalConfig.GenericLibrary.ILibraryEntryWithPartInfo,
		DentalConfig.GenericLibrary.ILibraryEntryWithSignature,
		DentalConfig.GenericLibrary.IEvaluateClassMembersByGenericInfoSignature,
		DentalConfig.GenericLibrary.ILibraryFileLoadedFromDisk,
		ILibraryGeneralData,
		IReferenceCoordinateSystem,
		ICanCreateDummy,
	    ICloneableDeep
	{
		/// <summary>
		/// "new" hides the Tooth member inherited from a base interface and makes it writable here.
		/// </summary>
		new Tooth Tooth { get; set; }

		/// <summary>
		/// Returns the Keyword of the Config with the currently selected DisplayInformation.
		///
		/// For example: Consider a Sleeve Library entry that has as type: Ball Abutment, with subtypes: D2.5, D3.5
		/// And a Sleeve Library entry that has as type: Ball Abutment, with subtypes: MicroScan
		///
		/// In this case, the Keywords behave the same as the KeywordAndDisplayInformation (see below).
		///
		/// They will both return null or a string like:
		///     "Ball Abutment \ D2.5" and
		///     "Ball Abutment \ MicroScan" respectively
		/// </summary>
		string[]                                Keywords { get; }

		/// <summary>
		/// This will return an array of all the currently selected KeywordAndDisplayInformation. The currently selected KeywordAndDisplayInformation are the ones that are also used to generate the Keywords property.
		///
		/// For example: Consider a Sleeve Library entry that has as type: Ball Abutment, with subtypes: D2.5, D3.5
		/// And a Sleeve Library entry that has as type: Ball Abutment, with subtypes: MicroScan
		///
		/// In this case, the KeywordAndDisplayInformation's behave the same as the Keywords properties (see above).
		///
		/// They will both return null or an object similar to:
		///     KeywordAndDisplayInformation[]
		///         {
		///             KeywordAndDisplayInformation { Keyword = "Ball Abutment", DisplayInformation = "D2.5" }
		///         } and
		///     KeywordAndDisplayInformation[]
		///         {
		///             KeywordAndDisplayInformation { Keyword = "Ball Abutment", DisplayInformation = "MicroScan" }
		///         }
		///
		/// respectively
		/// </summary>
		KeywordAndDisplayInformation?[]         KeywordAndDisplayInformations { get; }

		/// <summary>
		/// This is the information of the internal keyword and the display information of the current selection, concatenated.
		///
		/// For example: Consider a Sleeve Library entry that has as type: Ball Abutment, with subtypes: D2.5, D3.5
		/// And a Sleeve Library entry that has as type: Ball Abutment, with subtypes: MicroScan
		///
		/// In this case, the DisplayInformationDescriptorForSelected behaves as follows:
		/// Sleeve instance has DisplayInformationDescriptorForSelected: "Ball Abutment \ D2.5", and the Multi Sleeve instance has "Ball Abutment \ MicroScan"
		/// </summary>
		string                                  DisplayInformationDescriptorForSelected { get; }

		/// <summary>
		/// This is the information of the internal keyword of the current selection
		///
		/// For example: Consider a Sleeve Library entry that has as type: Ball Abutment, with subtypes: D2.5, D3.5
		/// And a Sleeve Library entry that has as type: Ball Abutment, with subtypes: MicroScan
		///
		/// In this case, the DisplayInformationDescriptorForSelectedWithoutKeywords behaves as follows:
		/// Sleeve instance has DisplayInformationDescriptorForSelectedWithoutKeywords: "D2.5", and the Multi Sleeve instance has "MicroScan"
		/// </summary>
		string                                  DisplayInformationDescriptorForSelectedWithoutKeywords { get; }

		/// <summary>
		/// This is for CAM (production) and contains all information about the currently selected subset
		/// </summary>
		string                                  CAMDescriptorForSelected { get; }

		string                                  DRMName { get; }
		EvreNorSoftwareVersionConstraint     SoftwareVersionConstraint { get; }
		string                                  RegulatoryClearance { get; }
		string                                  RegulatoryUnavailability { get; }
		string                                  PreviewIconFilename { get; }
		string                                  SupplierIconFilename { get; }
		bool                                    UseAnyWay { get; }
		bool                                    WasReloadedFromFile { get; }
		/// <summary>
		/// "new" hides the inherited LoadedFromFile and adds a setter.
		/// </summary>
		new string                              LoadedFromFile { get; set; }
		IEnumerable<string>                     GetToothPartFilesLoadedFromThisConfig(bool withPath);
		void                                    CheckLibraryIsInCurrentLibDir();
		bool                                    SignatureCheck();
		/// <summary>
		/// When this returns false, reloadedEntry carries the entry that was read again from disk.
		/// mayShowUnsignedWarning set to false keeps the unsigned warning from appearing.
		/// </summary>
		bool                                    CheckCacheIsValid(out ILibraryDataForDentalScene reloadedEntry, bool mayShowUnsignedWarning = true);
		List<DentalConfig.GenericLibrary.IConfigWithPartInfo>     FindSelectionsUsingToothPartFilename(string filename);
		void                                    ResetWarnings();
		void                                    RemoveFromTooth();

		PartInfo GetPreviewPartInfo();
		/// <summary>
		/// The backup dictionary is keyed by part type and holds a pair of a bool and a double for
		/// each part. It is passed by ref so that it can be filled in place.
		/// </summary>
		void BackupPartVisibility(Tooth tooth, ref Dictionary<ToothPartType, Tuple<bool, double>> partVisibilityBackup);
	}
}
