using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using DentalBaseDotNet;
using System.Collections;

namespace ImplantPlanningInfoFile
{
    /// <summary>
    /// Non-generic IComparer that sorts strings in natural order, e.g. "Tooth2" before "Tooth10".
    /// </summary>
    public class NumericComparer : IComparer
    {

        public int Compare(object x, object y)
        {
            // Only string pairs are compared; any other pair returns -1, whichever argument comes
            // first.
            if (x is string && y is string)
            {
                return StringLogicalComparer.Compare((string)x, (string)y);
            }
            return -1;
        }
    }

    /// <summary>
    /// Orders strings so that digit runs compare by numeric value and letters compare
    /// case-insensitively. For example, "file2" sorts before "file10" because the run "2" has fewer
    /// digits than "10".
    /// </summary>
    public class StringLogicalComparer
    {
        public static int Compare(string s1, string s2)
        {
            // handle nulls
            if (s1 == null && s2 == null)
                return 0;
            // null sorts before every string, including the empty string.
            if (s1 == null)
                return -1;
            if (s2 == null)
                return 1;

            // handle empty strings
            if (s1.Equals(string.Empty) && s2.Equals(string.Empty))
                return 0;
            // The empty string sorts before any non-empty one. These checks also guarantee that
            // index 0 exists for the reads below.
            if (s1.Equals(string.Empty))
                return -1;
            if (s2.Equals(string.Empty))
                return 1;

            // Skip all leading non-alphanumeric characters from the left
            // If there are none, we will start at the first character
            // We are only interested in alphanumeric blocks
            bool isLetterOrDigit1 = char.IsLetterOrDigit(s1, 0);
            // Only the first character is tested here: a string starting with a letter or digit
            // sorts after one starting with any other character. Past index 0, the rules in the
            // loop apply.
            bool isLetterOrDigit2 = char.IsLetterOrDigit(s2, 0);

            // Make sure the left or right starts with a alphanumeric block
            // prefer a alphanumeric block over a non-alphanumeric block
            if (isLetterOrDigit1 && !isLetterOrDigit2)
                return 1;

            if (!isLetterOrDigit1 && isLetterOrDigit2)
                return -1;


            // If we get here, we need to skip the last parts of the number
            // We are now sure we are on an alphanumeric block
            int index1 = 0;
            int index2 = 0;

            // saves search time outside the loop
            int compResult = 0;

            // The loop assumes both indices are inside their strings on entry. The non-empty
            // checks guarantee this on the first pass, and the length checks at the bottom
            // guarantee it on later passes.
            do
            {
                // Where one side has a digit and the other does not, the digit side sorts first.
                bool isDigit1 = char.IsDigit(s1, index1);
                bool isDigit2 = char.IsDigit(s2, index2);

                // If both parts are not numeric blocks, we are in a letterblock
                // ignore those. Compare letter per letter
                if (!isDigit1 && !isDigit2)
                {
                    // Among non-digits, a non-letter sorts before a letter. Two letters compare
                    // case-insensitively, and two other characters compare by UTF-16 code.
                    bool isLetter1 = char.IsLetter(s1, index1);
                    bool isLetter2 = char.IsLetter(s2, index2);

                    if ((isLetter1 && isLetter2) || (!isLetter1 && !isLetter2)) // both are of same type
                    {
                        if (isLetter1 && isLetter2)
                        {// do case insensitive comparison for letters
                            // char.ToLower uses the current culture, so letter order can depend on
                            // it.
                            compResult = char.ToLower(s1[index1]).CompareTo(char.ToLower(s2[index2]));
                        }
                        else
                        {
                            compResult = s1[index1].CompareTo(s2[index2]); //just compare everything else (i.e. commata/@)
                        }
                        if (compResult != 0)
                            return compResult;
                    }
                    else if (!isLetter1 && isLetter2)
                        return -1;
                    else if (isLetter1 && !isLetter2)
                        return 1;
                }
                else if (isDigit1 && isDigit2)
                {
                    // CompareNum leaves each index on the last digit of its run, so the increment
                    // below moves past the whole number.
                    compResult = CompareNum(s1, ref index1, s2, ref index2);
                    if (compResult != 0)
                        return compResult;
                }
                else if (isDigit1)
                    return -1; //if we are here one of the strings is shorter
                else if (isDigit2)
                    return 1; //and one char is a number


                //go to the next char in both strings
                index1++;
                index2++;

                // Reaching both ends together with no difference returns 0, so strings that differ
                // only in letter case are equal.
                if (index1 >= s1.Length && index2 >= s2.Length)
                    return 0;//both strings are equal
                // A string that is a prefix of the other sorts first. The loop condition below
                // covers s2 ending first.
                if (index1 >= s1.Length)
                    return -1; //s1 is shorter than s2
            } while (index2 < s2.Length);

            // if we get there s2 is shorter than s1
            return 1;
        }

        /// <summary>
        /// Compares the two numbers starting at the given index
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="i1"></param>
        /// <param name="s2"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        static int CompareNum(string s1, ref int i1, string s2, ref int i2)
        {
            // Compares two digit runs by value. Leading zeros are skipped, the run with more
            // significant digits is larger, and runs of equal length compare digit by digit. For
            // example, "12" vs "9" has 2 digits against 1, so 12 is larger.
            int nzStart1 = i1, nzStart2 = i2; // nz = nozero
            int end1 = i1, end2 = i2;
            int endLoop1 = 0, endLoop2 = 0;
            int returnValue = 0;

            // we want to find the end of the numbers
            // including zeros at the start of the number
            // this makes this sort numericly correct and 
            // not ascii/unicode correct
            ScanNumEnd(s1, i1, out end1, out nzStart1);
            ScanNumEnd(s2, i2, out end2, out nzStart2);

            int start1 = i1;
            int start2 = i2;

            // The caller's indices are left on the last digit of each run.
            i1 = end1 - 1;
            i2 = end2 - 1;

            int nzLength1 = end1 - nzStart1;
            int nzLength2 = end2 - nzStart2;


            // Fewer significant digits means a smaller value, so no digit-by-digit check is
            // needed.
            if (nzLength1 < nzLength2)
                return -1;
            if (nzLength1 > nzLength2)
                return 1;

            //the two numbers have the same length

            // i1 and i2 now point to the last char of 
            // the number. We might as well continue
            // to character match the characters
            for (int i = nzStart1, j = nzStart2; i <= i1; i++, j++)
            {
                // Decimal digit runs of the same length order the same way by character code as by
                // value.
                int result = s1[i].CompareTo(s2[j]);

                if (result != 0)
                    return result;
            }

            //number strings are equal
            //but we might have non nozero trailing zeros

            endLoop1 = end1 - start1;
            endLoop2 = end2 - start2;


            // For the same value, the run with more leading zeros sorts first: "a007" before "a07"
            // before "a7", and "00" before "0".
            if (endLoop1 == endLoop2)
                return 0; //no trailing zeros


            if (endLoop1 > endLoop2)
                return -1;

            return 1;
        }


        /// <summary>
        /// Scans the end of the number and no zero start from the starting point of a string
        /// </summary>
        /// <param name="s"></param>
        /// <param name="end"></param>
        /// <param name="nzStart"></param>
        static void ScanNumEnd(string s, int start, out int end, out int nzStart)
        {
            // Precondition: s[start] is a digit. end comes back one past the last digit, and
            // nzStart at the first non-zero digit, or at end if the run is all zeros. For "x0120y"
            // from index 1: nzStart 2, end 5.
            nzStart = start;
            end = start;
            bool countAsZero = true;

            while (char.IsDigit(s, end))
            {
                if (countAsZero)
                {
                    if (s[end] == '0')
                        nzStart++;
                    else
                        countAsZero = false;
                }
                end++;

                // Stops at the end of the string, since char.IsDigit(s, index) throws for an index
                // past the end.
                if (end >= s.Length) break;
            }
        }
    }
    /// <summary>
    /// quick hack for bone support registration. Simplify for sure. 
    /// for now we still are saving the same type
    /// of data when it is not needed. We can simplify this as all bone support case will
    /// have jaw mounting and no script case.
    /// 
    /// </summary>
    /// 
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class DicomRegistrationInformationOutput
    {
        public List<DicomRegistrationObjectInformation> AvailableDicomRegistrationObjects = null;


        public string RegistrationObjectChecksumUsedForRegistration = null;


        public bool DicomRegistrationWasPerformedAndAcceptable = false;

        // If true this flag allows a scan with registration mesh but without tooth mask as implant planning input
        //  This is done to support guides with dynamic bone support 
        public bool? AllowBoneSupportedGuideWithoutPerformedAndPreciseRegistration = null;

        public string ExtractedDicomSurfaceMeshUsedForRegistrationChecksum = null;


        /// <summary>
        /// This field has no Specified companion, so an unset NaN is written as "NaN".
        /// </summary>
        public double IsoThresholdUsedForRegistrationMeshGeneration = double.NaN;

        /// <summary>
        /// XmlSerializer writes a member only when its "&lt;name&gt;Specified" property returns
        /// true; XmlIgnore keeps the flag itself out of the file. Here a NaN threshold is left out,
        /// and reading a file without it keeps the NaN initializer.
        /// </summary>
        [XmlIgnore]
        public bool ExtractedProsthesisMeshUsedIsosurfaceThresholdSpecified { get { return !double.IsNaN(ExtractedProsthesisMeshUsedIsosurfaceThreshold); } }
        public double ExtractedProsthesisMeshUsedIsosurfaceThreshold = double.NaN;

        // volume based iso surface extractions for planning case are only done with threshold 900 HU on one scan at the moment.
        // Future releases might extract three different prosthesis meshes with multiple thresholds and more scans with more
        // meshes. 
        // Therefore a membership check is performed when parsing this XML, which prevents being able to read files from different future versions.
        // Due to that the two flags 
        // DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase and
        // DicomRegistrationMeshWasEditedAfterRegistration
        // are introduced


        public bool DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase = false;
        public bool DicomRegistrationMeshWasEditedAfterRegistration = false;
        public bool ExtractedProsthesisMeshWasManuallyEdited = false;

        public bool RegistrationInfluencedManually = false;

        public Matrix4? ManualRegistrationMatrix = null;

        public Matrix4? SceneOrientationTransformationAfterCTAlignment = null;

        public Matrix4? DicomCoordinatesToScanCoordinatesTransformation = null;
        public Matrix4? ScanCoordinatesToDicomCoordinatesTransformation = null;

        public List<AdditionalObjectToTransformAfterRegistration> AdditionalObjectsToTransformAfterRegistration = null;

        private ThreePointAlignmentInformation _threePointAlignmentInfo = null;

        /// <summary>
        /// A null, identity or non-finite orientation is not written, and a file without it reads
        /// back as null.
        /// </summary>
        public bool SceneOrientationTransformationAfterCTAlignmentSpecified { get { return !SceneOrientationTransformationAfterCTAlignment.GetValueOrDefault(Matrix4.Identity).isIdentity && !SceneOrientationTransformationAfterCTAlignment.GetValueOrDefault(Matrix4.Identity).isNaN_Or_Infinity; } }

        /// <summary>
        /// Null and empty lists are both omitted, and both read back as null.
        /// </summary>
        [XmlIgnore]
        public bool AdditionalObjectsToTransformAfterRegistrationSpecified { get { return AdditionalObjectsToTransformAfterRegistration != null && AdditionalObjectsToTransformAfterRegistration.Count > 0; } }

        public ThreePointAlignmentInformation ThreePointAlignmentInfo
        {
            get
            {
                // Never returns null: the first get creates an empty instance. So serialization
                // always writes this element even when nothing was set, and assigning null lasts
                // only until the next get.
                if (_threePointAlignmentInfo == null)
                    _threePointAlignmentInfo = new ThreePointAlignmentInformation();
                return _threePointAlignmentInfo;
            }
            set
            {
                _threePointAlignmentInfo = value;
            }
        }
    }

    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ImplantPlanningNerveObjectInformation
    {
        public int ID;

        public EvreNor.ToothPartType NerveType;
        public double NerveRadius;
        public double NerveDiameter;

        public List<Vec3> NerveControlPointsInDicomCoordinates = null;

        public List<Vec3> NerveControlPointsInScanCoordinates = null;
        public bool WasSkippedByUser = false;

        /// <summary>
        /// Zero or negative values are omitted and read back as 0. Radius and diameter are stored
        /// independently, with no check that one is twice the other.
        /// </summary>
        [XmlIgnore]
        public bool NerveRadiusSpecified { get { return NerveRadius > 0; } }
        [XmlIgnore]
        public bool NerveDiameterSpecified { get { return NerveDiameter > 0; } }
        /// <summary>
        /// Null and empty point lists are both omitted and read back as null.
        /// </summary>
        [XmlIgnore]
        public bool NerveControlPointsInDicomCoordinatesSpecified { get { return NerveControlPointsInDicomCoordinates != null && NerveControlPointsInDicomCoordinates.Count > 0; } }
        [XmlIgnore]
        public bool NerveControlPointsInScanCoordinatesSpecified { get { return NerveControlPointsInScanCoordinates != null && NerveControlPointsInScanCoordinates.Count > 0; } }
    }

    /// <summary>
    /// For each sinus planning case, three different segmentation information will be stored in pInfo component
    /// Here, the user single click point positions etc. will be stored for segmentation algorithm within welnodor planning and for further checks
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ImplantPlanningSinusSegmentationInformation
    {
        public int ID;

        /// <summary>
        /// Always written, unlike the scan-coordinate seed and the axial click point. Those two are
        /// omitted while NaN or infinite, and read back as NaN.
        /// </summary>
        public Vec3 SeedPointInDicomCoordinates;
        public Vec3 SeedPointInScanCoordinates = Vec3.NaN;
        public int SegmentationUpperThreshold;
        public bool WasManuelEdited;
        public Vec3 ClickPointSecondViewAxial = Vec3.NaN;

        public bool HasAcceptedIntersectionsWithInvasiveParts;

        [XmlIgnore]
        public bool SeedPointInScanCoordinatesSpecified { get { return !SeedPointInScanCoordinates.isNaN_Or_Infinity; } }
        [XmlIgnore]
        public bool ClickPointSecondViewAxialSpecified { get { return !ClickPointSecondViewAxial.isNaN_Or_Infinity; } }
    }

    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ImplantPlanningProsthesisBottomInformation
    {
        public string FileName;
        public string ProsthesisMeshSHA256FileHash;

        public List<List<Vec3>> ProsthesisBottomSelectionSplinesInDicomCoordinates = null;
        public List<List<Vec3>> ProsthesisBottomSelectionSplinesInScanCoordinates = null;
       
        public List<List<Vec3>> ProsthesisBottomSelectionSplineDirectionsInDicomCoordinates = null;
        public List<List<Vec3>> ProsthesisBottomSelectionSplineDirectionsInScanCoordinates = null;
        public string ProsthesisBottomSelectionFeatureLabels = null;
        /// <summary>
        /// Each spline list is omitted when null or empty and reads back as null, so readers must
        /// handle null rather than an empty list.
        /// </summary>
        [XmlIgnore]
        public bool ProsthesisBottomSelectionSplinesInDicomCoordinatesSpecified { get { return ProsthesisBottomSelectionSplinesInDicomCoordinates != null &&  ProsthesisBottomSelectionSplinesInDicomCoordinates.Count>0;  } }
        [XmlIgnore]
        public bool ProsthesisBottomSelectionSplinesInScanCoordinatesSpecified { get { return ProsthesisBottomSelectionSplinesInScanCoordinates != null && ProsthesisBottomSelectionSplinesInScanCoordinates.Count > 0; } }
        [XmlIgnore]
        public bool ProsthesisBottomSelectionSplineDirectionsInDicomCoordinatesSpecified { get { return ProsthesisBottomSelectionSplineDirectionsInDicomCoordinates != null && ProsthesisBottomSelectionSplineDirectionsInDicomCoordinates.Count > 0; } }
        [XmlIgnore]
        public bool ProsthesisBottomSelectionSplineDirectionsInScanCoordinatesSpecified { get { return ProsthesisBottomSelectionSplineDirectionsInScanCoordinates != null && ProsthesisBottomSelectionSplineDirectionsInScanCoordinates.Count > 0; } }
        /// <summary>
        /// An empty label string is omitted, so it reads back as null.
        /// </summary>
        [XmlIgnore]
        public bool ProsthesisBottomSelectionFeatureLabelsSpecified { get { return ProsthesisBottomSelectionFeatureLabels != null && ProsthesisBottomSelectionFeatureLabels.Length > 0; } }



    }
    /// <summary>
    /// possible future extension with a generalized collision object. we can design a more generalized mask since we are 
    /// basically only interested in the intersections with the invasive parts.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ImplantPlanningGenericCollisionObjectInformation
    {
        public string FileName = null;

        /// <summary>
        /// These matrices have no Specified companion and are always written.
        /// </summary>
        public Matrix4 MeshTransformationToDicomCoordinateSystem;
        public Matrix4 MeshTransformationToScanCoordinateSystem;

        public string SHA256FileHash = null;
    }

    [Serializable]
    public class ImplantPlanningInputFile
    {
        public string FileName { get; set; }
        public string SHA256FileHash { get; set; }
        public EvreNor.ToothPartType ToothPartType { get; set; }
    }

    [Serializable]
    public class ImplantPlanningOutputFile
    {
        public string FileName { get; set; }
        public string SHA256FileHash { get; set; }
    }

    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ImplantPlanningPanoramicCurveObjectInformation
    {
#pragma warning disable IDE1006 // Naming violation
        public List<Vec3> CurveControlPointsInDicomCoordinates = null;
#pragma warning restore IDE1006 // Naming violation

        public List<Vec3> CurveControlPointsInScanCoordinates = null;
    }

    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class VirtualToothExtractionMeshInformation
    {
        public string FileNameForSavedMeshInScanCoordinates = null;
        public string FileNameForSavedMeshInDicomCoordinates = null;
        public string FilePathOfOriginalMesh = null;
        

        public string SHA256FileHashScanCoordinates = null;
        public string SHA256FileHashDicomCoordinates = null;
        public string SHA256FileHashOfOriginalMesh = null;

        public string ToothNumbers = null;

        public EvreNor.ToothPartType ToothPartTypeInPlanning;
        public bool? WasUsedRegistrationObject = null;
    }

    /// <summary>
    /// info to transform additional meshes to same coordinate frame as default CT after registration
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class AdditionalObjectToTransformAfterRegistration
    {

        public string NameForDisplay;
        public string ObjectTypeName;
        public string FileName;
        public string SHA256FileHash;
        public bool WasSelectedToApplyRegistration = false;
    }





    [Serializable]
    public class AnchorPinInfo
    {
        public int ID;
        // library location descriptor
        public string AnchorPinLibraryEntryDescriptor = null;
        /// <summary>
        /// official geometry length
        /// </summary>
        public double? AnchorPinOfficialLength = null;
        public double? AnchorPinOfficialDiameterBody = null;
        public double? AnchorPinOfficialDiameterPlatform = null;
        /// <summary>
        /// Each nullable here is omitted while null, so an absent element reads back as null, not
        /// as 0 or false.
        /// </summary>
        [XmlIgnore]
        public bool AnchorPinLibraryEntryDescriptorSpecified { get { return AnchorPinLibraryEntryDescriptor != null; } }
        [XmlIgnore]
        public bool AnchorPinOfficialLengthSpecified { get { return AnchorPinOfficialLength != null; } }
        [XmlIgnore]
        public bool AnchorPinOfficialDiameterBodySpecified { get { return AnchorPinOfficialDiameterBody != null; } }
        [XmlIgnore]
        public bool AnchorPinOfficialDiameterPlatformSpecified { get { return AnchorPinOfficialDiameterPlatform != null; } }
        /// <summary>
        /// signature
        /// </summary>
        public string AnchorPinLibrarySignature=null;
        public bool? AnchorPinLibrarySignatureWasCorrect = null;
        [XmlIgnore]
        public bool AnchorPinLibrarySignatureSpecified { get { return AnchorPinLibrarySignature != null; } }
        [XmlIgnore]
        public bool AnchorPinLibrarySignatureWasCorrectSpecified { get { return AnchorPinLibrarySignatureWasCorrect != null; } }
        
        public bool? UsedAnchorPinLibraryWasLocallyAvailable = null;
        [XmlIgnore]
        public bool UsedAnchorPinLibraryWasLocallyAvailableSpecified { get { return UsedAnchorPinLibraryWasLocallyAvailable != null; } }
        /// <summary>
        /// Checksum of original STL
        /// need one of that for the pin. we already have one for 
        /// the supportgeometry
        /// </summary>
        public string AnchorPinOriginalSTLChecksum = null;
        public string AnchorPinSupportGeometryOriginalSTLChecksum = null;


        [XmlIgnore]
        public bool AnchorPinOriginalSTLChecksumSpecified { get { return AnchorPinOriginalSTLChecksum != null; } }
        [XmlIgnore]
        public bool AnchorPinSupportGeometryOriginalSTLChecksumSpecified { get { return AnchorPinSupportGeometryOriginalSTLChecksum != null; } }

        /// <summary>
        /// Axis pointing upwards
        /// </summary>
        public Vec3 AnchorPinAxisOcclusalInScanCoordinates = Vec3.NaN;



        /// <summary>
        /// Axis pointing upwards
        /// </summary>
        public Vec3 AnchorPinAxisOcclusalInDicomCoordinates = Vec3.NaN;

        /// <summary>
        /// Axis pointing downwards
        /// </summary>
        public Vec3 AnchorPinAxisImplantOrientationInScanCoordinates = Vec3.NaN;

        


        /// <summary>
        /// Axis pointing downwards
        /// </summary>
        public Vec3 AnchorPinAxisImplantOrientationInDicomCoordinates = Vec3.NaN;


        /// <summary>
        /// NaN marks unset points and axes. Their Specified properties leave out NaN or infinite
        /// values, which read back as NaN.
        /// </summary>
        public Vec3 AnchorPinReferencePointInDicomCoordinates = Vec3.NaN;
        public Vec3 AnchorPinReferencePointInScanCoordinates = Vec3.NaN;

        public Vec3 AnchorPinClickPointInDicomCoordinates = Vec3.NaN;
        public Vec3 AnchorPinClickPointInScanCoordinates = Vec3.NaN;



        /// <summary>
        /// lock position geometry transformation matrix in dicom coordinates. 
        /// should be the same as the matrix for the support geometry. perhaps can be removed
        /// </summary>
        public Matrix4 AnchorPinRotationMatrix = Matrix4.Zero;



        /// <summary>
        /// additional geometry of the anchorpin axis can be managed here, if changed with 
        /// libraryplace. sharing the same properties with the supportgeometry
        /// a better design would be to provide a three dimensional scaling matrix
        /// </summary>
        public Matrix4? MatrixAnchorPinGeometryInScanCoordinates = null;
        public Matrix4? MatrixAnchorPinGeometryInDicomCoordinates = null;

        [XmlIgnore]
        public bool AnchorPinAxisOcclusalInScanCoordinatesSpecified{get{return !AnchorPinAxisOcclusalInScanCoordinates.isNaN_Or_Infinity;}}
        [XmlIgnore]
        public bool AnchorPinAxisOcclusalInDicomCoordinatesSpecified{ get { return !AnchorPinAxisOcclusalInDicomCoordinates.isNaN_Or_Infinity; } }
        [XmlIgnore]
        public bool AnchorPinAxisImplantOrientationInScanCoordinatesSpecified{ get { return !AnchorPinAxisImplantOrientationInScanCoordinates.isNaN_Or_Infinity; } }
        [XmlIgnore]
        public bool AnchorPinAxisImplantOrientationInDicomCoordinatesSpecified{ get { return !AnchorPinAxisImplantOrientationInDicomCoordinates.isNaN_Or_Infinity; } }
        [XmlIgnore]
        public bool AnchorPinReferencePointInDicomCoordinatesSpecified{ get { return !AnchorPinReferencePointInDicomCoordinates.isNaN_Or_Infinity; } }
        [XmlIgnore]
        public bool AnchorPinReferencePointInScanCoordinatesSpecified{ get { return !AnchorPinReferencePointInScanCoordinates.isNaN_Or_Infinity; } }
        [XmlIgnore]
        public bool AnchorPinClickPointInDicomCoordinatesSpecified{ get { return !AnchorPinClickPointInDicomCoordinates.isNaN_Or_Infinity; } }
        [XmlIgnore]
        public bool AnchorPinClickPointInScanCoordinatesSpecified{ get { return !AnchorPinClickPointInScanCoordinates.isNaN_Or_Infinity; } }
        /// <summary>
        /// Matrix4.Zero is the unset marker for this matrix: it is not written, and an absent
        /// element reads back as Zero.
        /// </summary>
        [XmlIgnore]
        public bool AnchorPinRotationMatrixSpecified{ get { return !(AnchorPinRotationMatrix == Matrix4.Zero); } }



        /// <summary>
        /// Null, non-finite or all-zero geometry matrices are omitted and read back as null.
        /// </summary>
        [XmlIgnore]
        public bool MatrixAnchorPinGeometryInScanCoordinatesSpecified
        {get {
            return    MatrixAnchorPinGeometryInScanCoordinates != null 
                    && !MatrixAnchorPinGeometryInScanCoordinates.Value.isNaN_Or_Infinity
                    && !MatrixAnchorPinGeometryInScanCoordinates.Value.isZero;
        }
        }
        [XmlIgnore]
        public bool MatrixAnchorPinGeometryInDicomCoordinatesSpecified
        {
            get {return MatrixAnchorPinGeometryInDicomCoordinates != null 
                        && !MatrixAnchorPinGeometryInDicomCoordinates.Value.isNaN_Or_Infinity
                        && !MatrixAnchorPinGeometryInDicomCoordinates.Value.isZero;
            }
        }

        public bool? HasAcceptedIntersectionsWithInvasivePartsFromOppositeJaw = null;
        [XmlIgnore]
        public bool HasAcceptedIntersectionsWithInvasivePartsFromOppositeJawSpecified { get { return HasAcceptedIntersectionsWithInvasivePartsFromOppositeJaw.HasValue; } }

    }




    /// <summary>
    /// The jawbone segmentation might be changed after the plan was already imported into the clinic.
    /// This change is stored here.
    /// We will save the complete isosurface on the importer. Since no close interaction happens on the
    /// welnodor server side anymore, we will not extend the information that is saved in this XML.
    /// Furthermore, i think that there is no reason for rejecting comparison based on things like hashes.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class JawboneInformation
    {
        /// <summary>
        /// Absent values read back as null, which here means unknown rather than false or 0.
        /// </summary>
        public double? IsosurfaceThresholdUsedForAutomaticJawboneSegmentation = null;
        [XmlIgnore] public bool IsosurfaceThresholdUsedForAutomaticJawboneSegmentationSpecified { get { return IsosurfaceThresholdUsedForAutomaticJawboneSegmentation != null; } }

        public bool? AutomaticJawboneSegmentationWasManuallyModified = null;
        [XmlIgnore] public bool AutomaticJawboneSegmentationWasManuallyModifiedSpecified { get { return AutomaticJawboneSegmentationWasManuallyModified != null; } }

        public bool? JawboneMeshWasManuallyModified = null;
        [XmlIgnore] public bool JawboneMeshWasManuallyModifiedSpecified { get { return JawboneMeshWasManuallyModified != null; } }


        public string JawboneMeshFilename = null;
        [XmlIgnore] public bool JawboneMeshFilenameSpecified { get { return JawboneMeshFilename != null; } }

        /// <summary>
        /// Filename of the actually loaded jawbone mesh in the XML.
        /// This mesh might differ from the (manipulated) filename saved in the jawboneMeshFilename
        /// property. Only if the JawboneMeshWasManuallyModified property is true this two must not be equal.
        /// These two filename properties and booleans are done because it looks better in the XML if we have all
        /// information that is related to the jawbone information in one place.
        /// </summary>
        public string JawboneMeshLoadedFilename = null;
        [XmlIgnore] public bool JawboneMeshLoadedFilenameSpecified { get { return JawboneMeshLoadedFilename != null; } }

        public string JawboneMeshLoadedSHA256FileHash = null;
        [XmlIgnore] public bool JawboneMeshLoadedSHA256FileHashSpecified { get { return JawboneMeshLoadedSHA256FileHash != null; } }



        public string JawboneReducedMeshFilename = null;
        [XmlIgnore] public bool JawboneReducedMeshFilenameSpecified { get { return JawboneReducedMeshFilename != null; } }


        /// <summary>
        /// Starts as an empty list and is omitted while empty. A file without this element leaves
        /// it as the empty list rather than null.
        /// </summary>
        public List<EvreNor.BoneReductionMask> BoneReductionMaskInformation = new List<EvreNor.BoneReductionMask>();

        [XmlIgnore]
        public bool BoneReductionMaskInformationSpecified { get { return BoneReductionMaskInformation != null && BoneReductionMaskInformation.Any(); } }
    }

}
