/*
 * Gives a tooth part its save-to-file behaviour, naming, grouping and geometry helpers.
 * SaveToFileByUser looks at which extra transforms exist (jaw movement, scan-data matrix, DICOM
 * matrix), asks the user which coordinate system to use, and then calls either this class's
 * SaveToFile or the base one. The override of SaveToFile undoes any jaw movement before writing;
 * the base call keeps it. The static helpers group parts by part type and build readable names
 * from translations and tooth numbers, and UpdateShortName stores such a name in NameShort. Other
 * members read cached mesh data such as the implant centre, the implant matrix and the surgical
 * guide load flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DentalBaseDotNet;
using DentalConfig;
using EvreNor.Implants;
using EvreNor.Implants.ImplantShop;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor
{
	/******************************************************************
	* class: ToothPart
	*
	******************************************************************/

	public partial class ToothPart : ViewerObject
	{

		/// <summary>
		/// Classifies a point by which of the two signed plane distances from the part centre is
		/// larger in magnitude. For example, distances of 1 to the buccal-lingual plane and 3 to
		/// the mesial-distal plane give Mesial or Distal, by the sign of the 3. On a tie the
		/// buccal/lingual branch wins, and a distance of exactly zero counts as Mesial or Buccal.
		/// The axes come from Teeth[0], so the part needs at least one tooth.
		/// </summary>
		public ToothDir IsMesialBuccalDistalLingual( Vec3 queryPoint, bool queryPointIsInLocalCoordinateSystem )
		{
			Vec3 central = GetCenter();

			// The centre is in world coordinates, so a local query point has to be moved into the
			// same frame before any distances are taken.
			if ( queryPointIsInLocalCoordinateSystem )
				queryPoint = FromLocalCoordinateSystem(queryPoint);

			Vec3 axisBuccal=Teeth[0].AxisBuccal;
			Vec3 axisMesial=Teeth[0].AxisMesial;

			CPlane planeBuccalLingual = new CPlane( axisBuccal, central );
			CPlane planeMesialDistal = new CPlane( axisMesial, central );

			if ( Math.Abs( planeBuccalLingual.GetDistance( queryPoint ) )
				< Math.Abs( planeMesialDistal.GetDistance( queryPoint ) ) )
			{
				if ( planeMesialDistal.GetDistance( queryPoint ) >= 0.0 )
					return ToothDir.Mesial;
				else
					return ToothDir.Distal;
			}
			else
			{
				if ( planeBuccalLingual.GetDistance( queryPoint ) >= 0.0 )
					return ToothDir.Buccal;
				else
					return ToothDir.Lingual;
			}
		}

        /// <summary>
        /// The event is raised with 0 before the save and with +1 or -1 afterwards. Each branch
        /// returns through rt so the finally block can report the outcome. If an exception leaves
        /// rt at UNKNOWN_FEATURE, the finally block reports -1.
        /// </summary>
        public override RetVal SaveToFileByUser(MeshFileFormat fmt, string fileName)
        {
            var rt = RetVal.UNKNOWN_FEATURE;
            try
            {
                if (OnSaveToFileByUserEvent != null)
                {
                    OnSaveToFileByUserEvent(this, this, fileName, 0);
                }

                // Even with output writing disabled, the save still goes through SaveToFile, with
                // no user question and the identity matrix.
                if (Viewer.CustomerDisableOutputWriting) // Writing to disc is disabled. Provide some dummy here
                {
                     return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                }

                if (!Config.ApplicationSettings.SaveByUserAsksForMatrixType) // All parts shall be saved in base coordinate system, no user selection required
                {
                     return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                }

                // Model builder results get their own option list. Every option goes through a
                // production coordinate system matrix instead of the scan or DICOM matrices used
                // further down.
                if (ToothPartTypeCollection.ModelBuilderResults.Contains(this.PartType)) // we do not have a user selection for mbr results
                {
                    List<string> list = new List<string> { "SaveModelFileByUserInBaseCoordinateSystem", "SaveModelFileByUserMatrixTypeInOriginalScanData", "SaveModelFileByUserMatrixTypeDefault", "SaveModelFileByUserMatrixTypeDefaultWithJawMovement" };

                    // if we have no jaw movement, then remove the associated option
                    if (CurrentJawTransformation.isZero ||
                        CurrentJawTransformation==Matrix4.Identity ||
                        CurrentJawTransformation.isNaN_Or_Infinity
                        )
                        list.Remove("SaveModelFileByUserMatrixTypeDefaultWithJawMovement");

                    // The option list is built on the fly, so the index maps back to its option
                    // string rather than to a fixed position. Any index outside the list, such as
                    // a cancelled dialog, falls back to the base coordinate system option.
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", list);
                    string selected = "SaveModelFileByUserInBaseCoordinateSystem";
                    if (newIndex >= 0 && newIndex < list.Count)
                        selected = list[newIndex];

                    switch (selected)
                    {
                        case "SaveModelFileByUserInBaseCoordinateSystem":
                             return rt = base.SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelativeToBase));
                        case "SaveModelFileByUserMatrixTypeInOriginalScanData":
                             return rt = base.SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.RelatveToOriginalScans));
                        case "SaveModelFileByUserMatrixTypeDefault":
                             // This is the only option here that calls this.SaveToFile, which also
                             // strips the jaw movement. The "WithJawMovement" option below uses
                             // the same matrix but calls base.SaveToFile, so the movement stays in
                             // the output.
                             return rt = this.SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.InSceneCoordinates));
                        case "SaveModelFileByUserMatrixTypeDefaultWithJawMovement":
                             return rt = base.SaveToFile(fmt, fileName, ModelBuilderEvreNorHelper.CalculateMatrixToProductionCoordinateSystem(this, ModelBuilderEvreNorHelper.ToProductionCoordinateSystemType.InSceneCoordinates));
                    }
                }


                // ####
                // CONTINUE WITH LIST SELECTION
                // ####
                bool jawMovementExists = false;
                // A jaw movement only counts when it is non-null, non-zero, not the identity and
                // finite. A zero or identity matrix would leave the mesh unchanged or collapse it,
                // so neither is offered as a choice.
                if (CurrentJawTransformation != null &&
                    !CurrentJawTransformation.isZero &&
                    CurrentJawTransformation!=Matrix4.Identity)
                {
                    if (!CurrentJawTransformation.isNaN_Or_Infinity)
                    {
                        jawMovementExists = true;
                    }
                }

                bool matrixExists = false;
                bool invertWasRequired;
                // The scan-data matrix gets the same non-zero, non-identity, finite test. Saving
                // with its inverse writes the mesh back into the original scan frame.
                var oMatrixFromScan = CalculateMatrixFromScanDataToScene(out invertWasRequired);
                if (!oMatrixFromScan.isNaN_Or_Infinity &&
                    !oMatrixFromScan.isZero &&
                    oMatrixFromScan != Matrix4.Identity
                    )
                {
                    matrixExists = true;
                }

                bool dicomMatrixExists = false;
                // Only the first DICOM head scan is checked. Its MatrixToWorld is later inverted
                // to write the mesh in DICOM data coordinates.
                if (Jaw != null &&
                    Jaw.DicomHeadScans != null &&
                    Jaw.DicomHeadScans.Count > 0 &&
                    Jaw.DicomHeadScans[0] != null)
                {
                    if (!Jaw.DicomHeadScans[0].MatrixToWorld.isNaN_Or_Infinity)
                    {

                        if (!Jaw.DicomHeadScans[0].MatrixToWorld.isZero &&
                            Jaw.DicomHeadScans[0].MatrixToWorld != Matrix4.Identity
                            )
                        {
                            dicomMatrixExists = true;
                        }
                    }
                }

                // When none of the three transforms exists there is nothing to choose between, so
                // the part is saved in scene coordinates without asking.
                if (!jawMovementExists &&
                    !matrixExists &&
                    !dicomMatrixExists
                    )
                {
                    return rt = SaveToFile(fmt, fileName, Matrix4.Identity); // nothing further to ask!
                }
                else if (jawMovementExists && matrixExists && dicomMatrixExists)
                {
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] {
                     "SaveFileByUserMatrixTypeInOriginalScanData",
                      "SaveFileByUserInOriginalDICOMData",
                        "SaveFileByUserMatrixTypeJawMovementInOriginalScanData",
                          "SaveFileByUserMatrixTypeJawMovement",
                          "SaveFileByUserMatrixTypeWithoutJawMovement",
                            });

                    // The case numbers follow the order of the option strings above. Cases that
                    // call base.SaveToFile keep the jaw movement, and cases that call SaveToFile
                    // remove it. Case 3, for example, keeps the jaw movement with no further
                    // matrix, while case 4 removes it. Any other index throws.
                    switch (newIndex)
                    {
                        case 0:
                             return rt = SaveToFile(fmt, fileName, oMatrixFromScan.Inverse());
                        case 1:
                             return rt = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 2:
                             return rt = base.SaveToFile(fmt, fileName, oMatrixFromScan.Inverse());
                        case 3:
                             return rt = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 4:
                             return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                else if (
                    jawMovementExists && matrixExists
                    )
                {
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] {
                     "SaveFileByUserMatrixTypeInOriginalScanData",
                        "SaveFileByUserMatrixTypeJawMovementInOriginalScanData",
                          "SaveFileByUserMatrixTypeJawMovement",
                          "SaveFileByUserMatrixTypeWithoutJawMovement",
                            });

                    // Same mapping as the three-transform list, without the DICOM entry: cases 1
                    // and 2 keep the jaw movement, and cases 0 and 3 remove it.
                    switch (newIndex)
                    {
                        case 0:
                             return rt = SaveToFile(fmt, fileName, oMatrixFromScan.Inverse());
                        case 1:
                             return rt = base.SaveToFile(fmt, fileName, oMatrixFromScan.Inverse());
                        case 2:
                             return rt = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 3:
                             return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                else if (
                    jawMovementExists && dicomMatrixExists
                    )
                {
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] {
                        "SaveFileByUserTypeDefaultWithoutJawMovement",
                            "SaveFileByUserInOriginalDICOMData",
                            "SaveFileByUserJawMovementInOriginalScanData",
                            });

                    // Case 0 removes the jaw movement, case 1 keeps it and applies the inverse
                    // DICOM matrix, and case 2 keeps it with no further matrix.
                    switch (newIndex)
                    {
                        case 0:
                             return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 1:
                             return rt = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 2:
                             return rt = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                else if (
                    matrixExists && dicomMatrixExists
                    )
                {
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] {
                     "SaveFileByUserMatrixTypeInOriginalScanData",
                      "SaveFileByUserInOriginalDICOMData",
                      "SaveFileByUserMatrixTypeDefault",
                            });

                    // This switch has no default, so an index outside 0 to 2 drops through to the
                    // identity save at the end of the try block.
                    switch (newIndex)
                    {
                        case 0:
                             return rt = SaveToFile(fmt, fileName, oMatrixFromScan.Inverse());
                        case 1:
                             return rt = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 2:
                             return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                    }
                }
                else if (matrixExists)
                {
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] {
                     "SaveFileByUserMatrixTypeInOriginalScanData",
                      "SaveFileByUserMatrixTypeDefault",
                            });

                    // Indices other than 0 and 1 also fall through to the identity save below.
                    switch (newIndex)
                    {
                        case 0:
                             return rt = SaveToFile(fmt, fileName, oMatrixFromScan.Inverse());
                        case 1:
                             return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                    }
                }
                else if (jawMovementExists)
                {
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] {
                            "SaveFileByUserJawMovementInOriginalScanData",
                            "SaveFileByUserTypeDefaultWithoutJawMovement",
                            });

                    switch (newIndex)
                    {
                        // base.SaveToFile skips the jaw undo, so case 0 writes the part with its
                        // jaw movement applied.
                        case 0:
                             return rt = base.SaveToFile(fmt, fileName, Matrix4.Identity);
                        case 1:
                             return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                        default:
                            throw new NotImplementedException("Dear developer: This option is not implemented yet");
                    }
                }
                else if (dicomMatrixExists)
                {
                    int newIndex = MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] {
                     "SaveFileByUserInOriginalDICOMData",
                      "SaveFileByUserInScanCoordinates",
                            });

                    // Case 0 writes in DICOM data coordinates and case 1 in scene coordinates.
                    // Other indices fall through to the identity save below.
                    switch (newIndex)
                    {
                        case 0:
                             return rt = base.SaveToFile(fmt, fileName, Jaw.DicomHeadScans[0].MatrixToWorld.Inverse());
                        case 1:
                             return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                    }
                }
                else
                {
                 return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
                }

                // Reached when a switch without a default gets an unlisted index. It saves in
                // scene coordinates with the jaw movement removed.
                return rt = SaveToFile(fmt, fileName, Matrix4.Identity);
             // ####
             // END OF LIST SELECTION
             // ####


            }
            finally
            {
                // The second event call reports +1 only when rt ended as RetVal.OK. Because it
                // sits in finally, it also runs when a branch throws.
                if (OnSaveToFileByUserEvent != null)
                {
                    int rValue;
                    if (rt == RetVal.OK)
                        rValue = +1;
                    else
                        rValue = -1;

                    OnSaveToFileByUserEvent(this, this, fileName, rValue);
                }
            }
        }


        /// <summary>
        /// Every save routed through this override is refused for a non-confidential part loaded
        /// from the surgical guide library when that design is not supported. Confidential parts
        /// skip this check.
        /// </summary>
        public override RetVal SaveToFile(MeshFileFormat fmt, string fileName, Matrix4 transformationMatrix)
        {
            if (! IsConfidential)
            {
                if (this.WasLoadedFromSurgicalGuideLibrary)
                {
                    if (!EvreNor.SurgicalGuide.LibraryDataForDentalScene<EvreNor.SurgicalGuide.Sleeve>.SurgicalGuideDesignIsSupported)
                    {
                        return RetVal.ILLEGAL_ARGUMENT;
                    }
                }
            }

            Matrix4 popped = Matrix4.Identity;
            // The jaw undo is applied only for a non-null, non-zero, non-identity, finite jaw
            // transformation; otherwise popped stays the identity. popped is multiplied on the
            // left of the caller's matrix.
            if (CurrentJawTransformation != null &&
                !CurrentJawTransformation.isZero &&
                CurrentJawTransformation != Matrix4.Identity)
            {
                if (CurrentJawTransformation.isNaN_Or_Infinity == false)
                {
                    // Moves the mesh from world into local space, applies the inverse of the jaw
                    // movement, then moves it back to world space. The net effect is to undo the jaw
                    // movement in the part's own frame. It is applied before the caller's matrix.
                    popped = this.MatrixFromWorld * CurrentJawTransformation.Inverse() * this.MatrixToWorld;
                }
            }

            return base.SaveToFile(fmt, fileName, popped * transformationMatrix);
        }

        /// <summary>
        /// Connector and any part type not listed here map to SurfaceType.Unknown.
        /// </summary>
        public static SurfaceType ToothPartTypeToSurfaceType(ToothPartType tp)
        {
            switch(tp)
            {
                case ToothPartType.PrimaryTelescope:
                    return SurfaceType.PrimaryTelescope;
                case ToothPartType.Coping:
                    return SurfaceType.CopingBase;
                case ToothPartType.AnatomicCrown:
                    return SurfaceType.Crown;
                case ToothPartType.Connector:
                    return SurfaceType.Unknown;
                case ToothPartType.AnatomicPontic:
                    return SurfaceType.Pontic;
                case ToothPartType.ReducedPontic:
                    return SurfaceType.ReducedPontic;
                case ToothPartType.AnatomicInlay:
                    return SurfaceType.Inlay;
                case ToothPartType.InlaySupport:
                    return SurfaceType.InlaySupport;

            }
            return SurfaceType.Unknown;
        }
        public SurfaceType PartTypeToSurfaceType()
        {
            return ToothPartTypeToSurfaceType(this.PartType);
        }

        public static ulong Backup_StoreData_And_Synchronize(List<ToothPart> parts)
        {
            return Backup_StoreData_And_Synchronize(parts, 0);
        }
        /// <summary>
        /// List&lt;ToothPart&gt; cannot be passed where a List&lt;ViewerObject&gt; is needed,
        /// because List&lt;T&gt; is not covariant. A new list is therefore built from the same
        /// objects. A null or empty input returns 0 without calling the ViewerObject overload.
        /// </summary>
        public static ulong Backup_StoreData_And_Synchronize(List<ToothPart> parts, ulong forceToUseThisOrLargerTimeValue)
        {
            if (parts == null || parts.Count == 0) // nothing to do
                return 0;

            List<ViewerObject> list = new List<ViewerObject>();

            foreach (ToothPart tp in parts)
                list.Add(tp); // upcast

            return Backup_StoreData_And_Synchronize(list, forceToUseThisOrLargerTimeValue);
        }
        /// <summary>
        /// Same upcast and empty-input rule as above, forwarded to the ViewerObject overload that
        /// makes new backups where it decides they are needed.
        /// </summary>
        public static ulong Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(List<ToothPart> parts)
        {
            if (parts == null || parts.Count == 0) // nothing to do
                return 0;

            List<ViewerObject> list = new List<ViewerObject>();

            foreach (ToothPart tp in parts)
                list.Add(tp); // upcast

            return Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(list);
        }




        // legacy properties
        public int WasCreatedByEngineBuild { get { return WasCreatedByEngineInformation.EngineBuild; } }

        /// <summary>
        /// Replaces the stored engine information with a freshly created history token.
        /// </summary>
        public void WasCreatedByEngineInformationSetToNow() { _WasCreatedByEngineInformation = EvreNor.JawSceneHistoryToken.NewToken; }


        public JawSceneHistoryToken WasCreatedByEngineInformation
        {
            get
            {
                // The jaw's newest scene-save and start dates are written into a local copy. The
                // getter returns the field.
                var ret = _WasCreatedByEngineInformation;

                var jaw = this.Jaw;
                if (jaw != null)
                {
                    var jawt = jaw.JawSceneHistoryTokenNewest;
                    ret.DateLastSceneSave = jawt.DateLastSceneSave;
                    ret.DateStart = jawt.DateStart;
                }

                return _WasCreatedByEngineInformation;
            }

            set
            { _WasCreatedByEngineInformation = value; }
        }

        /// <summary>
        /// Implants for implant planning use the centre cached in the mesh data under
        /// "ImplantMeshCenter". All other part types use the base centre.
        /// </summary>
        public override Vec3 GetCenter()
        {
            if (this.PartType == ToothPartType.ImplantForImplantPlanning)
            {
                // should have a mesh cached center! (apply implant matrix on DLL side if not)
                Vec3? vd = GetMeshData_Point("ImplantMeshCenter", true);

                // A missing value counts as NaN here, so a missing centre and a non-finite one
                // take the same path.
                if(vd.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity)
                {
                    // The exception is raised only in implant planning mode with a debugger
                    // attached or in unit test mode. In every other case the base centre is
                    // returned instead.
                    if(Debugger.IsAttached ||
                        Config.ApplicationSettings.UnitTestMode)
                    {
                        if (Config.ApplicationSettings.ImplantPlanningMode)
                        {
                            throw new Exception("Center of implant is undefined."); // debugging!
                        }
                    }
                    

                    return base.GetCenter();
                }

                return vd.GetValueOrDefault(Vec3.NaN);
            }





            return base.GetCenter();
      }

      /// <summary>
      /// Sorts with LINQ OrderBy on Name; the result is evaluated lazily.
      /// </summary>
      public static IEnumerable<ToothPart> OrderByName(IEnumerable<ToothPart> parts)
      {
         return parts.OrderBy(p => p.Name);
      }

		public static IEnumerable<ToothPart> OrderByNameOverrideForDisplayOrName(IEnumerable<ToothPart> parts)
		{
			return parts.OrderBy(p => p.NameOverrideForDisplayOrName);
		}

		/// <summary>
		/// Makes a List of Lists that have similar ToothPartTypes
		/// </summary>
		public static List<KeyValuePair<ToothPartType, List<ToothPart>>> ToothPartListToListsByPartType(List<ToothPart> parts)
		{
			// A null list gives null. Grouping is done by the dictionary helper, and the groups
			// are then put into a list.
			if (parts == null)
				return null;
			Dictionary<ToothPartType, List<ToothPart>> dict = ToothPartListToDictionaryByPartType(parts);

			// sort the dictionary by part type
			List<KeyValuePair<ToothPartType, List<ToothPart>>> dictOrderedByPartType = new List<KeyValuePair<ToothPartType, List<ToothPart>>>();
			foreach (ToothPartType tpt in dict.Keys)
				dictOrderedByPartType.Add(new KeyValuePair<ToothPartType, List<ToothPart>>(tpt, dict[tpt]));

			// Groups are ordered by where their part type first appears in the input, not by the
			// enum value. For example, [Crown, Coping, Crown] gives the Crown group (first index
			// 0) before the Coping group (index 1).
			return dictOrderedByPartType.OrderBy(kv => parts.FindIndex(p => p.PartType == kv.Key)).ToList();
		}

		/// <summary>
		/// Makes a dictionary of ToothParts that have similar ToothPartTypes
		/// </summary>
		public static Dictionary<ToothPartType, List<ToothPart>> ToothPartListToDictionaryByPartType(List<ToothPart> parts)
		{
			if (parts == null)
				return null;
			// Each part type gets one list, created the first time that type is seen. Parts keep
			// their input order within each list.
			Dictionary<ToothPartType, List<ToothPart>> dict = new Dictionary<ToothPartType, List<ToothPart>>();
			foreach (ToothPart tp in parts)
			{
				if (!dict.TryGetValue(tp.PartType, out var list))
				{
					list = new List<ToothPart>();
					dict[tp.PartType] = list;
				}
				list.Add(tp);
			}
			return dict;
		}

		/// <summary>
		/// Generates a user readable string for a list of ToothParts
		/// </summary>
		public static string GenerateUserConsolidatedReadableStringForListOfToothParts(List<ToothPart> parts, string separatorAfterEachPartType = "\n", Dictionary<ToothPartType, string> NameOverrideForDisplayForPartTypes = null, bool tryUseLongTranslationsForPartTypes = true, bool usePartTypeToStringInsteadOfNamesOrTranslationForInternalStrings=false)
		{
			// A null list gives null and an empty list gives an empty string. Otherwise there is
			// one entry per part type, in the first-appearance order from
			// ToothPartListToListsByPartType.
			if (parts == null)
				return null;
			if (parts.Count == 0)
				return "";

			// Only a separator that is exactly "\n" is swapped for the platform newline; any other
			// separator is used as given.
			if (separatorAfterEachPartType == "\n")
				separatorAfterEachPartType = System.Environment.NewLine;

            List<KeyValuePair<ToothPartType, List<ToothPart>>> dict = ToothPartListToListsByPartType(parts);

			string str = "";
			foreach ( KeyValuePair<ToothPartType, List<ToothPart>> kv in dict )
			{
				// key
				ToothPartType key = kv.Key;

				// value
				List<ToothPart> list = kv.Value;

				// string
				if (str.Length > 0)
				{
					str += separatorAfterEachPartType;
				}

				// The parts of one type are turned into a tooth list and sorted along the jaw, so
				// the tooth numbers in the text follow the jaw order.
				ToothList toothList = new ToothList(list);
				toothList.SortTeethAlongJaw();

				string teethText = null;

				// An entry in the caller's override dictionary wins and skips all translation
				// lookups for that part type.
				if (NameOverrideForDisplayForPartTypes == null || !NameOverrideForDisplayForPartTypes.TryGetValue(key, out teethText))
				{
					// In internal-string mode the entry is just the file-name tooth numbers, a
					// dash and the enum name, and the default short-name formatting is skipped.
					if (usePartTypeToStringInsteadOfNamesOrTranslationForInternalStrings)
					{
						str += toothList.ToothNumbersForFileNames(true) + "-" + key.ToString();
						continue;
					}

					if (tryUseLongTranslationsForPartTypes)
					{
						string val = "";
						// The long description is looked up under the key
						// "<PartType>.LongDescription". If there is no such entry, teethText stays
						// null.
						if (DentalConfig.ConfigBase.Translation.TryTranslate(key.ToString() + ".LongDescription", ref val))
						{
							teethText = val;
						}
					}

                    // A single part with its own display name gets that name added in brackets.
                    // When there is no long description, the short translation of the part type is
                    // used, or an empty string if that is missing too.
                    if (tryUseLongTranslationsForPartTypes &&
                        list.Count == 1 &&
                    !string.IsNullOrWhiteSpace(list[0].NameOverrideForDisplay) )
                    {
                        {
                            if (string.IsNullOrWhiteSpace(teethText))
                            {
                                if (!DentalConfig.ConfigBase.Translation.TryTranslate(key.ToString(), ref teethText))
                                {
                                    teethText = "";
                                }
                            }
                            teethText += "(" + list[0].NameOverrideForDisplay + ")";
                        }
                    }
				}

				// NameOverrideForDisplayOnly is true here, so a resolved teethText replaces the
				// part type name instead of being followed by it in brackets. A null teethText
				// keeps the plain translated part type name.
				str += GenerateADefaultShortName(key, toothList, teethText, true);
			}

			return str;
		}

		/// <summary>
		/// Builds "&lt;tooth text&gt; - &lt;part name&gt;". A single tooth gives "&lt;Tooth&gt;
		/// &lt;number&gt; (&lt;reconstruction type&gt;) - &lt;part name&gt;", where the bracket is
		/// left out if it matches the part name. Several teeth give "&lt;Teeth&gt; &lt;numbers&gt;"
		/// or a multidie prefix. Antagonist and CustomLabeled parts get no " - " separator, and
		/// Antagonist gets no tooth text at all.
		/// </summary>
		public static string GenerateADefaultShortName(ToothPartType PartType, IReadOnlyList<Tooth> teeth, string NameOverrideForDisplay = null, bool NameOverrideForDisplayOnly = false)
		{
			List<Tooth> lothTeeth = new List<Tooth>();
			if (teeth != null)
				lothTeeth.AddRange(teeth);

			// Metadata such as multidie and reconstruction type is read from the first tooth in
			// the input order. That lookup happens before any sorting.
			Tooth previewToothToUseForMetaData = (lothTeeth.Count == 0 ? null : lothTeeth[0]);

			string text = "";
			string partTranslationName = DentalConfig.ConfigBase.Translation[PartType.ToString()];
			string teethText = ToothList.ToothNumbersForDisplay(lothTeeth, true);

			if ( NameOverrideForDisplay != null && NameOverrideForDisplay.Length > 0 )
			{
				string short_generic_desc = null;
				// GenericVisualization first tries a short description keyed on the lower-cased
				// override. Any other type, or a failed lookup, uses the translated override, with
				// the type name in brackets unless NameOverrideForDisplayOnly is set.
				if (PartType == ToothPartType.GenericVisualization && DentalConfig.ConfigBase.Translation.TryTranslate("GenericVisualization." + NameOverrideForDisplay.ToLowerInvariant(), ref short_generic_desc))
				{
					partTranslationName = short_generic_desc;
				}
				else
				{
					partTranslationName = DentalConfig.ConfigBase.Translation[NameOverrideForDisplay] + (NameOverrideForDisplayOnly ? "" : " (" + partTranslationName + ")");
				}
			}

			if ( PartType != ToothPartType.Antagonist && previewToothToUseForMetaData != null )
			{
				// A tooth number of 0 marks a part with no tooth assignment. It is labelled as an
				// imported object, unless it is CustomLabeled, in which case it gets nothing.
				if ( previewToothToUseForMetaData.ToothNumber != 0 )
				{
					if ( lothTeeth.Count > 1 )
					{
						ToothSorter.SortTeethAlongJaw(lothTeeth);

						if (previewToothToUseForMetaData.IsMultidie)
							text += DentalConfig.ConfigBase.Translation["MultiDie"] + ": ";
						else
							text += DentalConfig.ConfigBase.Translation["Teeth"] + " ";
						text += teethText;
					}
					else
					{
						if (previewToothToUseForMetaData.IsMultidie)
							text += DentalConfig.ConfigBase.Translation["MultiDie"] + ": ";
						else
							text += DentalConfig.ConfigBase.Translation["Tooth"] + " ";
						text += previewToothToUseForMetaData.ToothNumberForDisplay;

						string reconType = DentalConfig.ConfigBase.Translation[previewToothToUseForMetaData.ReconstructionType.ToString() + ".ReconstructionType"];
						bool addReconType = (partTranslationName != reconType);

						// The setting removes the reconstruction type only for part types in the
						// ScanDataOfJaw collection, and never for UnsegmentedTooth.
						if (addReconType && Config.ApplicationSettings.ToothPartShortNameAvoidReconstructionTypeForScanDataOfJaw)
						{
							// Since this is a setting that can be applied by the company admin, 
							// we should limit it to parts whose partType can only be ScanDataOfJaw and when also not UnsegmentedTooth.

							if (ToothPartTypeCollection.ScanDataOfJaw.Contains(PartType) && PartType != ToothPartType.UnsegmentedTooth)
							{
								addReconType = false;
							}
						}

						if (addReconType) // sounds like meta data information.
						{ text += " (" + reconType + ")"; }
					}
				}
				else
				{
					if ( PartType != ToothPartType.CustomLabeled )
						text += DentalConfig.ConfigBase.Translation["ImportedObject"];
				}
			}

			switch ( PartType )
			{
				case ToothPartType.Antagonist:
					break;
				case ToothPartType.CustomLabeled:
					break;
				default:
					text += " - ";
					break;
			}

			text += partTranslationName;
			return text;
		}

		public virtual void UpdateShortName()
		{
            // The display override is passed in, but not the "only" flag, so the part type name
            // stays in brackets after the override.
            var text = GenerateADefaultShortName(PartType, Teeth, NameOverrideForDisplay);

            if (Config.ApplicationSettings.ToothPartShortNameIncludeFileName)
            {
                var fn = FileName;
                // "uninitialized_string" is treated like an empty file name, so nothing is added
                // to the name.
                if (!string.IsNullOrWhiteSpace(fn) && fn != "uninitialized_string")
                {
                    try
                    {
                        // The file name is shortened to its last segment only when it is not
                        // already in the text (ignoring case) and the long-name setting is off.
                        // Otherwise the full path is added. If getting the file name throws, the
                        // text is kept without any file name.
                        var fn_shortener = System.IO.Path.GetFileName(fn);
                        if (text == null ||
                            !text.ToLowerInvariant().Contains(fn_shortener.ToLowerInvariant()))
                        {
                            if (!Config.ApplicationSettings.ToothPartShortNameIncludeFileNameLong)
                            {
                                fn = fn_shortener;
                            }
                        }
                        text = text + " " + fn;
                    }
                    catch
                    {

                    }
                }
            }

            NameShort = text;
		}



		public LibraryPartInfo LibraryPartInfo
		{
			get { return m_LibraryPartInfo; }
			set { 

                // A null value is accepted. A value is refused only when its signature check is
                // explicitly false, because an unknown state counts as checked. The error is
                // reported first and then thrown, so the field stays unchanged.
                if (value!=null)
                {
                    if (!value.SignatureWasCheckedOnLoad.GetValueOrDefault(true)) // if it was NOT checked
                    {
                        var exc = new Exception("Cannot set LibraryPartInfo as signature was not checked");
                        ErrorReporting.HandleException(exc, false);
                        throw exc;
                    }
                }
                m_LibraryPartInfo = value;
            }
		}

        public Vec3? AxisOcclusalFromLibrary(ImplantConfig configThisToothPartWasLoadedFrom, bool isAxisForSecondaryConnectionRequested)
        {
            // Returns null when there is no config or its selection is not valid.
            if (
                configThisToothPartWasLoadedFrom == null ||
                    !configThisToothPartWasLoadedFrom.IsSelectionValid()
                    )
                return null;


            // A missing secondary-connection matrix fails loudly only under a debugger. Otherwise
            // it falls back to the identity below, and the axis of the primary connection is
            // returned.
            if (Debugger.IsAttached & isAxisForSecondaryConnectionRequested)
            {
                if (!configThisToothPartWasLoadedFrom.SelectedMatrixToSecondaryConnection.HasValue)
                {
                    throw new Exception("Axis occlusal for secondary connection was requested but no matrix to secondary connection was defined! ImplantConfig: "+ configThisToothPartWasLoadedFrom.DisplayInformationDescriptorForSelected);
                }
            }

            var matrixToSecondaryConnection
                = isAxisForSecondaryConnectionRequested ?
                configThisToothPartWasLoadedFrom.SelectedMatrixToSecondaryConnection.GetValueOrDefault(Matrix4.Identity)
                : Matrix4.Identity
                ;

            // When no matrix was stored at file load, this is the zero matrix. The product is then
            // zero too, and the method returns null instead of a zero axis.
            var matrixFromFile = this.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Zero);

            var finalMatrix = matrixToSecondaryConnection * matrixFromFile
                * this.MatrixToWorld;


            if (finalMatrix.isZero || finalMatrix.isNaN_Or_Infinity)
            {
                return null;
            }

            // Only the rotation part of the combined matrix is applied to the selected occlusal
            // axis, and the result is normalized to unit length.
            return finalMatrix.MultDirMatrix(configThisToothPartWasLoadedFrom.SelectedAxisOcclusal).GetNormalized();
        }

        public override RetVal DiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog(out int out_invalidVertices, out int out_invalidTriangles)
        {
            int it = 0;
            int iv = 0;
            // The base discards the invalid elements. This override only passes the counts on and
            // adds error reporting.
            var retVal = base.DiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog(out iv, out it);
            out_invalidVertices = iv;
            out_invalidTriangles = it;


            switch (retVal)
            {
                case RetVal.OK:
                case RetVal.NoJob:
                    break;
                default:
                    // A report is made only when the result is neither OK nor NoJob and both
                    // counts are positive. Whether it is shown comes from the setting, which
                    // defaults to the prototype-release flag, which in turn defaults to true.
                    if (it > 0 && iv > 0)
                    {
                        ErrorReporting.HandleException(new Exception("InvalidTrianglesAndVerticesFromMeshStructure for ToothPartType=" + PartType.ToString()
                            + " Name="+ Name +" InvalidTris=" + it.ToString() + " InvalidVerts=" + iv.ToString())
                            , Config.ApplicationSettings.ShowDiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog.GetValueOrDefault(Config.ApplicationSettings.IsPrototypeRelease.GetValueOrDefault(true)));
                    }
                    break;
            }

            return retVal;
        }


        public bool WasLoadedFromSurgicalGuideLibrary
        {
            get
            {
                // Only whether the keyword is present matters; the stored integer is not read.
                var dm = GetMeshData_Int(EvreNor.SurgicalGuide.LibraryDataForDentalScene<EvreNor.SurgicalGuide.Sleeve>.SurgicalGuideDesignWasSupportedOnLoadKeyword);

                return dm.HasValue;
            }
        }


        /// <summary>
        /// Finds the first parent child-object in this list.
        /// </summary>
        public ToothPart ChildObjectParentFindFirstInThisList(ICollection<ToothPart> listToLookThrough, bool inAnyViewer)
        {
            // Walks up the parent chain, starting from the parent, and returns the first ancestor
            // that is in the list. It returns null for an empty list, at the top of the chain, or
            // when the first match is not a ToothPart.
            if (listToLookThrough == null ||
                    listToLookThrough.Count == 0)
                return null;

            ViewerObject t = this;
            // The walk is capped at 1002 steps, so a cyclic parent chain cannot loop forever.
            // Reaching the cap triggers the assertion and returns null.
            for (int i = 0; i <= 1001; i++)
            {
                t = inAnyViewer ? t.ChildObjectParentInAnyViewer : t.ChildObjectParent;
                if (t == null)
                {
                    return null;
                }
                if (listToLookThrough.Contains(t))
                {
                    return t as ToothPart;
                }
            }

            Trace.Assert(false, "ChildObjectParentFindFirstInThisList stack overflow");
            return null;
        }


        public override void OnChildObjectAdded(ViewerObject obj)
        {
            base.OnChildObjectAdded(obj);
        }



        public override void OnChildObjectRemoved(ViewerObject obj)
        {
            base.OnChildObjectRemoved(obj);
        }



    }
}
