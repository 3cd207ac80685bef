/*
 * Holds one planned implant's record, plus three smaller records, as plain public fields laid out
 * for XmlSerializer. The smaller records hold density reference values, registration-object
 * details and three-point alignment points. Nearly every optional field in ImplantInfo and
 * ImplantPlanningDensityReferences has a read-only, XmlIgnore-marked bool named after it plus
 * "Specified". XmlSerializer reads that bool before writing the field and leaves the element out
 * when it is false. The unset marker depends on the type: null for strings, nullable numbers and
 * matrices, NaN for vectors and angles, and -1 for the tooth number, which has no flag. Callers
 * assign fields directly, and nothing depends on the order in which they are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Windows;
using System.Xml.Serialization;
using DentalBaseDotNet;
using welnodor;

namespace ImplantPlanningInfoFile
{
	/// <summary>
	/// Covers one implant and, beside it, a stock abutment and an abutment interface. Each of the
	/// three has library identity, signature and checksum fields, axes, reference points and a
	/// placement matrix in both scan and DICOM coordinates. A new instance has every vector and
	/// angle at NaN and every nullable and reference field null, so serializing it unchanged writes
	/// little more than ToothNumberFDI.
	/// </summary>
	[Serializable]
	public class ImplantInfo
	{
		public string ImplantLibraryEntryDescriptor;

		/// <summary>
		/// Only read while writing: a null descriptor is left out, while an empty string still
		/// yields an empty element. An absent element leaves the field null on load.
		/// </summary>
		[XmlIgnore]
		public Boolean ImplantLibraryEntryDescriptorSpecified { get { return ImplantLibraryEntryDescriptor != null; } }

		public string ImplantID;

		[XmlIgnore]
		public Boolean ImplantIDSpecified { get { return ImplantID != null; } }

		/// <summary>
		/// No Specified flag, so it is written on every save. A record whose tooth was never
		/// assigned carries -1, not 0.
		/// </summary>
		public int ToothNumberFDI = -1;

		public string ImplantCompatibilityID;

		/// <summary>
		/// Unlike the other string flags this uses IsNullOrEmpty, so an empty ID is omitted exactly
		/// like a null one. After a round trip, an empty ID therefore comes back as null.
		/// </summary>
		[XmlIgnore]
		public Boolean ImplantCompatibilityIDSpecified { get { return !String.IsNullOrEmpty( ImplantCompatibilityID ); } }

		public List< string > ImplantConnectionIDs;

		/// <summary>
		/// False for a null list and for a list with no items, so an empty list produces no element
		/// at all rather than an empty wrapper.
		/// </summary>
		[XmlIgnore]
		public Boolean ImplantConnectionIDsSpecified
		{
			get
			{
				return ImplantConnectionIDs != null && ImplantConnectionIDs.Count > 0;
			}
		}

		/// <summary>
		/// The official dimensions, offsets and lock count below are nullable so that "not given"
		/// stays distinct from a real 0. A value of 0 is written; null is not.
		/// </summary>
		public Double? ImplantOfficialLength;

		[XmlIgnore]
		public Boolean ImplantOfficialLengthSpecified { get { return ImplantOfficialLength.HasValue; } }

		public Double? ImplantOfficialDiameter;

		[XmlIgnore]
		public Boolean ImplantOfficialDiameterSpecified { get { return ImplantOfficialDiameter.HasValue; } }

		public Double? ImplantOfficialBodyDiameter;

		[XmlIgnore]
		public Boolean ImplantOfficialBodyDiameterSpecified { get { return ImplantOfficialBodyDiameter.HasValue; } }

		public Double? BoneHeightOffset;

		[XmlIgnore]
		public Boolean BoneHeightOffsetSpecified { get { return BoneHeightOffset.HasValue; } }

		public Double? BoneLevelToCatalogOffset;

		[XmlIgnore]
		public Boolean BoneLevelToCatalogOffsetSpecified { get { return BoneLevelToCatalogOffset.HasValue; } }

		public Double? ReferenceHeightOffset;

		/// <summary>
		/// Also treats a stored NaN as unset, so for these three offsets a NaN is not written even
		/// though the nullable holds a value. The nullable doubles above only test HasValue, so a
		/// NaN placed in one of them is written.
		/// </summary>
		[XmlIgnore]
		public Boolean ReferenceHeightOffsetSpecified { get { return ReferenceHeightOffset.HasValue && !double.IsNaN(ReferenceHeightOffset.Value); } }

		public Double? ReferenceRotationOffset;

		[XmlIgnore]
		public Boolean ReferenceRotationOffsetSpecified { get { return ReferenceRotationOffset.HasValue && !double.IsNaN(ReferenceRotationOffset.Value); } }

		public Double? RotationMarkerToReferenceOffset;

		[XmlIgnore]
		public Boolean RotationMarkerToReferenceOffsetSpecified { get { return RotationMarkerToReferenceOffset.HasValue && !double.IsNaN(RotationMarkerToReferenceOffset.Value); } }

		public Int32? RotationLockCount;

		[XmlIgnore]
		public Boolean RotationLockCountSpecified { get { return RotationLockCount.HasValue; } }

		public string ImplantLibrarySignature;

		[XmlIgnore]
		public Boolean ImplantLibrarySignatureSpecified { get { return ImplantLibrarySignature != null; } }

		/// <summary>
		/// Three-state: only null leaves the element out. Both true and false are written, so a
		/// false result survives a round trip.
		/// </summary>
		public Boolean? ImplantLibrarySignatureWasCorrect;

		[XmlIgnore]
		public Boolean ImplantLibrarySignatureWasCorrectSpecified { get { return ImplantLibrarySignatureWasCorrect.HasValue; } }

		public Boolean? UsedImplantLibraryWasLocallyAvailable;

		[XmlIgnore]
		public Boolean UsedImplantLibraryWasLocallyAvailableSpecified { get { return UsedImplantLibraryWasLocallyAvailable.HasValue; } }

		public string ImplantOriginalSTLChecksum;

		[XmlIgnore]
		public Boolean ImplantOriginalSTLChecksumSpecified { get { return ImplantOriginalSTLChecksum != null; } }

		/// <summary>
		/// Vectors start at Vec3.NaN, so an untouched vector counts as unset. Its flag writes it
		/// only when isNaN_Or_Infinity reports false, which makes assigning Vec3.NaN again the way
		/// to clear it.
		/// </summary>
		public Vec3 ImplantAxisOcclusalInScanCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean ImplantAxisOcclusalInScanCoordinatesSpecified { get { return !this.ImplantAxisOcclusalInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 ImplantAxisOcclusalInDicomCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean ImplantAxisOcclusalInDicomCoordinatesSpecified { get { return !this.ImplantAxisOcclusalInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 ImplantAxisImplantOrientationInScanCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean ImplantAxisImplantOrientationInScanCoordinatesSpecified { get { return !this.ImplantAxisImplantOrientationInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 ImplantAxisImplantOrientationInDicomCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean ImplantAxisImplantOrientationInDicomCoordinatesSpecified { get { return !this.ImplantAxisImplantOrientationInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 ImplantReferencePointInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantReferencePointInDicomCoordinatesSpecified { get { return !this.ImplantReferencePointInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 ImplantReferencePointInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantReferencePointInScanCoordinatesSpecified { get { return !this.ImplantReferencePointInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 ImplantClickPointInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantClickPointInDicomCoordinatesSpecified { get { return !this.ImplantClickPointInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 ImplantClickPointInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantClickPointInScanCoordinatesSpecified { get { return !this.ImplantClickPointInScanCoordinates.isNaN_Or_Infinity; } }

		/// <summary>
		/// The six implant secondary vectors are themselves marked XmlIgnore, so XmlSerializer
		/// neither writes nor reads them. Their Specified flags therefore have no effect on the
		/// file and only report, in memory, whether a value has been set.
		/// </summary>
		[XmlIgnore]
		public Vec3 ImplantSecondaryAxisOcclusalInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantSecondaryAxisOcclusalInScanCoordinatesSpecified { get { return !this.ImplantSecondaryAxisOcclusalInScanCoordinates.isNaN_Or_Infinity; } }

		[XmlIgnore]
		public Vec3 ImplantSecondaryAxisOcclusalInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantSecondaryAxisOcclusalInDicomCoordinatesSpecified { get { return !this.ImplantSecondaryAxisOcclusalInDicomCoordinates.isNaN_Or_Infinity; } }

		[XmlIgnore]
		public Vec3 ImplantSecondaryAxisImplantOrientationInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantSecondaryAxisImplantOrientationInScanCoordinatesSpecified { get { return !this.ImplantSecondaryAxisImplantOrientationInScanCoordinates.isNaN_Or_Infinity; } }

		[XmlIgnore]
		public Vec3 ImplantSecondaryAxisImplantOrientationInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantSecondaryAxisImplantOrientationInDicomCoordinatesSpecified { get { return !this.ImplantSecondaryAxisImplantOrientationInDicomCoordinates.isNaN_Or_Infinity; } }

		[XmlIgnore]
		public Vec3 ImplantSecondaryReferencePointInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantSecondaryReferencePointInDicomCoordinatesSpecified { get { return !this.ImplantSecondaryReferencePointInDicomCoordinates.isNaN_Or_Infinity; } }

		[XmlIgnore]
		public Vec3 ImplantSecondaryReferencePointInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean ImplantSecondaryReferencePointInScanCoordinatesSpecified { get { return !this.ImplantSecondaryReferencePointInScanCoordinates.isNaN_Or_Infinity; } }

        /// <summary>
        /// The rotation marker directions are not XmlIgnore-marked, so unlike the secondary vectors
        /// above they are saved whenever their flags are true.
        /// </summary>
        public Vec3 ImplantRotationMarkerDirectionInScanCoordinates = Vec3.NaN;

        [XmlIgnore]
        public Boolean ImplantRotationMarkerDirectionInScanCoordinatesSpecified { get { return !this.ImplantRotationMarkerDirectionInScanCoordinates.isNaN_Or_Infinity; } }

        public Vec3 ImplantRotationMarkerDirectionInDicomCoordinates = Vec3.NaN;

        [XmlIgnore]
        public Boolean ImplantRotationMarkerDirectionInDicomCoordinatesSpecified { get { return !this.ImplantRotationMarkerDirectionInDicomCoordinates.isNaN_Or_Infinity; } }

        /// <summary>
        /// Angles use double.NaN instead of a nullable as the unset marker. The flag tests only for
        /// NaN, so an angle of 0 is a real value and is written.
        /// </summary>
        public double AngleImplantAxisOcclusalInScanCoordinatesToAxisX = double.NaN;

		[XmlIgnore]
		public Boolean AngleImplantAxisOcclusalInScanCoordinatesToAxisXSpecified { get { return !double.IsNaN( this.AngleImplantAxisOcclusalInScanCoordinatesToAxisX ); } }

		public double AngleImplantAxisOcclusalInScanCoordinatesToAxisY = double.NaN;

		[XmlIgnore]
		public Boolean AngleImplantAxisOcclusalInScanCoordinatesToAxisYSpecified { get { return !double.IsNaN( this.AngleImplantAxisOcclusalInScanCoordinatesToAxisY ); } }

		public double AngleImplantAxisOcclusalInScanCoordinatesToAxisZ = double.NaN;

		[XmlIgnore]
		public Boolean AngleImplantAxisOcclusalInScanCoordinatesToAxisZSpecified { get { return !double.IsNaN( this.AngleImplantAxisOcclusalInScanCoordinatesToAxisZ ); } }

		public double AngleImplantAxisOcclusalInDicomCoordinatesToAxisX = double.NaN;

		[XmlIgnore]
		public Boolean AngleImplantAxisOcclusalInDicomCoordinatesToAxisXSpecified { get { return !double.IsNaN( this.AngleImplantAxisOcclusalInDicomCoordinatesToAxisX ); } }

		public double AngleImplantAxisOcclusalInDicomCoordinatesToAxisY = double.NaN;

		[XmlIgnore]
		public Boolean AngleImplantAxisOcclusalInDicomCoordinatesToAxisYSpecified { get { return !double.IsNaN( this.AngleImplantAxisOcclusalInDicomCoordinatesToAxisY ); } }

		public double AngleImplantAxisOcclusalInDicomCoordinatesToAxisZ = double.NaN;

		[XmlIgnore]
		public Boolean AngleImplantAxisOcclusalInDicomCoordinatesToAxisZSpecified { get { return !double.IsNaN( this.AngleImplantAxisOcclusalInDicomCoordinatesToAxisZ ); } }

		public Matrix4? MatrixImplantGeometryInScanCoordinates;

		/// <summary>
		/// Written only when the matrix is present, not flagged by isNaN_Or_Infinity, and not
		/// reported by isZero. A matrix that isZero accepts is therefore treated the same as null
		/// and omitted.
		/// </summary>
		[XmlIgnore]
		public Boolean MatrixImplantGeometryInScanCoordinatesSpecified { get { return this.MatrixImplantGeometryInScanCoordinates.HasValue && !this.MatrixImplantGeometryInScanCoordinates.Value.isNaN_Or_Infinity && !this.MatrixImplantGeometryInScanCoordinates.Value.isZero; } }

		public Matrix4? MatrixImplantGeometryInDicomCoordinates;

		[XmlIgnore]
		public Boolean MatrixImplantGeometryInDicomCoordinatesSpecified { get { return this.MatrixImplantGeometryInDicomCoordinates.HasValue && !this.MatrixImplantGeometryInDicomCoordinates.Value.isNaN_Or_Infinity && !this.MatrixImplantGeometryInDicomCoordinates.Value.isZero; } }

		/// <summary>
		/// The stock abutment group follows the implant's conventions: null strings and null
		/// nullable bools are omitted, and vectors default to NaN.
		/// </summary>
		public string StockAbutmentLibraryEntryDescriptor;

		[XmlIgnore]
		public Boolean StockAbutmentLibraryEntryDescriptorSpecified { get { return StockAbutmentLibraryEntryDescriptor != null; } }

		public string StockAbutmentLibrarySignature;

		[XmlIgnore]
		public Boolean StockAbutmentLibrarySignatureSpecified { get { return StockAbutmentLibrarySignature != null; } }

		public Boolean? StockAbutmentLibrarySignatureWasCorrect;

		[XmlIgnore]
		public Boolean StockAbutmentLibrarySignatureWasCorrectSpecified { get { return StockAbutmentLibrarySignatureWasCorrect.HasValue; } }

		public Boolean? UsedStockAbutmentLibraryWasLocallyAvailable;

		[XmlIgnore]
		public Boolean UsedStockAbutmentLibraryWasLocallyAvailableSpecified { get { return UsedStockAbutmentLibraryWasLocallyAvailable.HasValue; } }

		public string StockAbutmentOriginalSTLChecksum;

		[XmlIgnore]
		public Boolean StockAbutmentOriginalSTLChecksumSpecified { get { return StockAbutmentOriginalSTLChecksum != null; } }

		public Vec3 StockAbutmentAxisOcclusalInScanCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean StockAbutmentAxisOcclusalInScanCoordinatesSpecified { get { return !this.StockAbutmentAxisOcclusalInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentAxisOcclusalInDicomCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean StockAbutmentAxisOcclusalInDicomCoordinatesSpecified { get { return !this.StockAbutmentAxisOcclusalInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentAxisImplantOrientationInScanCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean StockAbutmentAxisImplantOrientationInScanCoordinatesSpecified { get { return !this.StockAbutmentAxisImplantOrientationInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentAxisImplantOrientationInDicomCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean StockAbutmentAxisImplantOrientationInDicomCoordinatesSpecified { get { return !this.StockAbutmentAxisImplantOrientationInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentReferencePointInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentReferencePointInDicomCoordinatesSpecified { get { return !this.StockAbutmentReferencePointInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentReferencePointInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentReferencePointInScanCoordinatesSpecified { get { return !this.StockAbutmentReferencePointInScanCoordinates.isNaN_Or_Infinity; } }

		/// <summary>
		/// These stock abutment secondary vectors carry no XmlIgnore, so, unlike the implant's
		/// secondary vectors, they are written whenever their flags are true.
		/// </summary>
		public Vec3 StockAbutmentSecondaryAxisOcclusalInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentSecondaryAxisOcclusalInScanCoordinatesSpecified { get { return !this.StockAbutmentSecondaryAxisOcclusalInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentSecondaryAxisOcclusalInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentSecondaryAxisOcclusalInDicomCoordinatesSpecified { get { return !this.StockAbutmentSecondaryAxisOcclusalInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentSecondaryAxisImplantOrientationInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentSecondaryAxisImplantOrientationInScanCoordinatesSpecified { get { return !this.StockAbutmentSecondaryAxisImplantOrientationInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentSecondaryAxisImplantOrientationInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentSecondaryAxisImplantOrientationInDicomCoordinatesSpecified { get { return !this.StockAbutmentSecondaryAxisImplantOrientationInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentSecondaryReferencePointInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentSecondaryReferencePointInDicomCoordinatesSpecified { get { return !this.StockAbutmentSecondaryReferencePointInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 StockAbutmentSecondaryReferencePointInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean StockAbutmentSecondaryReferencePointInScanCoordinatesSpecified { get { return !this.StockAbutmentSecondaryReferencePointInScanCoordinates.isNaN_Or_Infinity; } }

		public Matrix4? MatrixStockAbutmentGeometryInScanCoordinates;

		[XmlIgnore]
		public Boolean MatrixStockAbutmentGeometryInScanCoordinatesSpecified { get { return this.MatrixStockAbutmentGeometryInScanCoordinates.HasValue && !this.MatrixStockAbutmentGeometryInScanCoordinates.Value.isNaN_Or_Infinity && !this.MatrixStockAbutmentGeometryInScanCoordinates.Value.isZero; } }

		public Matrix4? MatrixStockAbutmentGeometryInDicomCoordinates;

		[XmlIgnore]
		public Boolean MatrixStockAbutmentGeometryInDicomCoordinatesSpecified { get { return this.MatrixStockAbutmentGeometryInDicomCoordinates.HasValue && !this.MatrixStockAbutmentGeometryInDicomCoordinates.Value.isNaN_Or_Infinity && !this.MatrixStockAbutmentGeometryInDicomCoordinates.Value.isZero; } }

		/// <summary>
		/// The abutment interface group repeats the same pattern but has no secondary vectors, no
		/// rotation marker and no angles.
		/// </summary>
		public string AbutmentInterfaceLibraryEntryDescriptor;

		[XmlIgnore]
		public Boolean AbutmentInterfaceLibraryEntryDescriptorSpecified { get { return AbutmentInterfaceLibraryEntryDescriptor != null; } }

		public string AbutmentInterfaceLibrarySignature;

		[XmlIgnore]
		public Boolean AbutmentInterfaceLibrarySignatureSpecified { get { return AbutmentInterfaceLibrarySignature != null; } }

		public Boolean? AbutmentInterfaceLibrarySignatureWasCorrect;

		[XmlIgnore]
		public Boolean AbutmentInterfaceLibrarySignatureWasCorrectSpecified { get { return AbutmentInterfaceLibrarySignatureWasCorrect.HasValue; } }

		public Boolean? UsedAbutmentInterfaceLibraryWasLocallyAvailable;

		[XmlIgnore]
		public Boolean UsedAbutmentInterfaceLibraryWasLocallyAvailableSpecified { get { return UsedAbutmentInterfaceLibraryWasLocallyAvailable.HasValue; } }

		public string AbutmentInterfaceOriginalSTLChecksum;

		[XmlIgnore]
		public Boolean AbutmentInterfaceOriginalSTLChecksumSpecified { get { return AbutmentInterfaceOriginalSTLChecksum != null; } }

		public Vec3 AbutmentInterfaceAxisOcclusalInScanCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean AbutmentInterfaceAxisOcclusalInScanCoordinatesSpecified { get { return !this.AbutmentInterfaceAxisOcclusalInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 AbutmentInterfaceAxisOcclusalInDicomCoordinates = Vec3.NaN ;

		[XmlIgnore]
		public Boolean AbutmentInterfaceAxisOcclusalInDicomCoordinatesSpecified { get { return !this.AbutmentInterfaceAxisOcclusalInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 AbutmentInterfaceAxisImplantOrientationInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean AbutmentInterfaceAxisImplantOrientationInScanCoordinatesSpecified { get { return !this.AbutmentInterfaceAxisImplantOrientationInScanCoordinates.isNaN_Or_Infinity; } }

		public Vec3 AbutmentInterfaceAxisImplantOrientationInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean AbutmentInterfaceAxisImplantOrientationInDicomCoordinatesSpecified { get { return !this.AbutmentInterfaceAxisImplantOrientationInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 AbutmentInterfaceReferencePointInDicomCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean AbutmentInterfaceReferencePointInDicomCoordinatesSpecified { get { return !this.AbutmentInterfaceReferencePointInDicomCoordinates.isNaN_Or_Infinity; } }

		public Vec3 AbutmentInterfaceReferencePointInScanCoordinates = Vec3.NaN;

		[XmlIgnore]
		public Boolean AbutmentInterfaceReferencePointInScanCoordinatesSpecified { get { return !this.AbutmentInterfaceReferencePointInScanCoordinates.isNaN_Or_Infinity; } }

		public Matrix4? MatrixAbutmentInterfaceGeometryInScanCoordinates;

		[XmlIgnore]
		public Boolean MatrixAbutmentInterfaceGeometryInScanCoordinatesSpecified { get { return this.MatrixAbutmentInterfaceGeometryInScanCoordinates.HasValue && !this.MatrixAbutmentInterfaceGeometryInScanCoordinates.Value.isNaN_Or_Infinity && !this.MatrixAbutmentInterfaceGeometryInScanCoordinates.Value.isZero; } }

		public Matrix4? MatrixAbutmentInterfaceGeometryInDicomCoordinates;

		[XmlIgnore]
		public Boolean MatrixAbutmentInterfaceGeometryInDicomCoordinatesSpecified { get { return this.MatrixAbutmentInterfaceGeometryInDicomCoordinates.HasValue && !this.MatrixAbutmentInterfaceGeometryInDicomCoordinates.Value.isNaN_Or_Infinity && !this.MatrixAbutmentInterfaceGeometryInDicomCoordinates.Value.isZero; } }

		/// <summary>
		/// Written as a nested element only when non-null; an absent element leaves the field null
		/// on load.
		/// </summary>
		public SleeveAndKitInfo SleeveAndKitInformation;

		[XmlIgnore]
		public Boolean SleeveAndKitInformationSpecified { get { return SleeveAndKitInformation != null; } }

		/// <summary>
		/// Nullable so that a missing answer is left out of the file, while an explicit false is
		/// still stored.
		/// </summary>
		public Boolean? HasAcceptedIntersectionsWithInvasivePartsFromOppositeJaw;

		[XmlIgnore]
		public Boolean HasAcceptedIntersectionsWithInvasivePartsFromOppositeJawSpecified { get { return HasAcceptedIntersectionsWithInvasivePartsFromOppositeJaw.HasValue; } }
	}

	/// <summary>
	/// Density reference values, each an optional single-precision number that is omitted from XML
	/// while null.
	/// </summary>
	[Serializable]
	[GenerateXmlSerializerIncludeAttribute]
	public class ImplantPlanningDensityReferences
	{
		public Single? TissueReferenceValue;

		[XmlIgnore]
		public Boolean TissueReferenceValueSpecified { get { return TissueReferenceValue.HasValue; } }

		public Single? BoneReferenceValue;

		[XmlIgnore]
		public Boolean BoneReferenceValueSpecified { get { return BoneReferenceValue.HasValue; } }

		public Single? ToothReferenceValue;

		[XmlIgnore]
		public Boolean ToothReferenceValueSpecified { get { return ToothReferenceValue.HasValue; } }

		public Single? ThresholdReferenceValue;

		[XmlIgnore]
		public Boolean ThresholdReferenceValueSpecified { get { return ThresholdReferenceValue.HasValue; } }

		/// <summary>
		/// Get-only and expression-bodied, so XmlSerializer does not write it. Each call packs the
		/// four values into a new list and returns true if any holds a value. For example, only
		/// BoneReferenceValue = 400 gives true, and all four null gives false.
		/// </summary>
		public Boolean AnyReferencesSpecified => new List< Single? >() { this.TissueReferenceValue, this.BoneReferenceValue, this.ToothReferenceValue, this.ThresholdReferenceValue }.Any( r => r.HasValue );
	}

	/// <summary>
	/// Details of a registration object with no Specified flags. Every value-type field is always
	/// written, and the string fields follow XmlSerializer's default of omitting null.
	/// </summary>
	[Serializable]
	[GenerateXmlSerializerIncludeAttribute]
	public class DicomRegistrationObjectInformation
	{
		/// <summary>
		/// A non-nullable struct, so it is always written, holding its default value if never
		/// assigned.
		/// </summary>
		public Matrix4 TransformationAppliedToOriginalMesh;

		public string FileName;

		/// <summary>
		/// Kept as one string rather than a collection, so it is written as a single text element
		/// whatever it lists.
		/// </summary>
		public string ToothNumbersFDI;

		public string SHA256FileHash;

		public string RegistrationObjectChecksum;

		/// <summary>
		/// Both bools default to false, so they need assigning only when true; both are always
		/// written.
		/// </summary>
		public Boolean MeshWasEditedAfterLoading;

		public Boolean MeshWasTransformedAfterSceneOrientationFix;		
	}

	/// <summary>
	/// Points picked on a DICOM object and on a registration object for a three-point alignment,
	/// plus an iso threshold.
	/// </summary>
	[Serializable]
	[GenerateXmlSerializerIncludeAttribute]
	public class ThreePointAlignmentInformation
	{
		/// <summary>
		/// Starts both lists empty, not null, so points can be added straight after construction
		/// without a null check.
		/// </summary>
		public ThreePointAlignmentInformation()
		{
			this.PointsOnDicomObject = new List< Vec3 >();
			this.PointsOnRegistrationObject = new List< Vec3 >();
		}

		public List< Vec3 > PointsOnDicomObject;

		public List< Vec3 > PointsOnRegistrationObject;

		/// <summary>
		/// NaN marks "not set". With no Specified flag it is still written, and XmlSerializer
		/// writes it as the text NaN.
		/// </summary>
		public Double IsoThreshold = Double.NaN;
	}
}
