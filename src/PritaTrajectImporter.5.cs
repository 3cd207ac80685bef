/*
 * Turns treatment data from an external planning source into project files and implant parts.
 * ImportFromExternalSource derives target mesh paths from the project file and asks the user to
 * pick scans for each needed part type. It copies or merges those scans into the project folder,
 * then converts implant_pin_data XML files into per-tooth implantPosition files.
 * GetImplantPartsFromPosition later takes such a position, selects a library entry, builds a
 * placement matrix and loads the parts into a scene. The other two methods set a jaw's preselected
 * tooth library from XML and rewrite tooth fields by application settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using SysForm = System.Windows.Forms;
using System.Xml.Serialization;

using GalaSoft.MvvmLight.Messaging;

using DentalBaseDotNet;
using DentalConfig;
using static DentalConfig.LogFiles;
using static DentalBaseDotNet.Toolbox;

namespace EvreNor
{
	/// <summary>
	/// Holds only static helpers and keeps no state between calls; the only state that persists is
	/// what is written to files, to the tooth, jaw or treatment objects passed in, and to the
	/// session event log.
	/// </summary>
	public class PritaTrajectImporter
	{		
		/// <summary>
		/// Returns the loaded parts, or null after logging a session event and showing a message
		/// box; dt.ImplantConfig is only replaced when loading succeeded.
		/// </summary>
		public static List<ToothPart> GetImplantPartsFromPosition(ProjectFileXML.ImplantPosition ip, Tooth dt, Scene sceneToAddTo)
		{
			ImplantConfig ic = new ImplantConfig();		
			// An abutment is assumed when the implant type has one or when the tooth connects to
			// neither neighbour.
			bool? hasAbutment = dt.ImplantTypeHasAbutment || (!dt.ConnectToDistalNeighbor && !dt.ConnectToMesialNeighbor);
			// With the auto-select setting off, null is passed instead, so the selection gets no
			// abutment flag.
			if (!Config.ApplicationSettings.ImplantLibraryAutoSelectWithOrWithoutRotationLock) hasAbutment = null;

			// A library entry is only looked up by keywords when no imported geometry is given;
			// imported geometry skips this lookup.
			if (ip.ImportImplantGeometry == null)
			{
				if (!ic.SelectByKeywords(ip.Library, ip.Type, ip.Subtype, hasAbutment))
				{
					DentalConfig.ErrorReporting.AddSessionEvent("ImplantLibraryEntryMissing : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
					SolverenMessageBox.Show(ConfigBase.Translation["ImplantLibraryEntryMissing"] + " : " + Environment.NewLine + Environment.NewLine + "\"" + ip.Library + "\"");
					return null;
				}
			}

			// The tooth restriction is checked for imported geometry too, against whatever the
			// fresh ImplantConfig reports as selected.
			if (!ic.IsSelectedAllowedForTooth(dt))
			{
                // Builds the allowed teeth for the message as display numbers joined by commas,
                // for example "11,21".
                string allowedTeethString = ic.SelectedRestrictToTeethList.Select(tn => { return I18nProvider.GetToothNumberForDisplay(tn); }).Aggregate((tn1, tn2) => tn1 + "," + tn2);
                DentalConfig.ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryNotAllowedForTooth : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
				SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ImplantConfig.NotAllowedForTooth.Description", ic.DisplayInformationDescriptorForSelectedWithoutKeywords, dt.ToothNumberForDisplay, allowedTeethString), ConfigBase.Translation["ImplantConfig.NotAllowedForTooth.Title"]);
				return null;
			}

			// The placement comes from the first valid source: MatrixImplantGeometry as stored,
			// then TransformationMatrix transposed, then a frame built from Position, Axis and
			// Orientation. If none is usable, trans stays Zero and the invalid-matrix branch below
			// is taken.
			Matrix4 trans = Matrix4.Zero;
			if (ip.MatrixImplantGeometry != Matrix4.Zero && !ip.MatrixImplantGeometry.isNaN_Or_Infinity)
				trans = ip.MatrixImplantGeometry;
			else if (ip.TransformationMatrix != Matrix4.Zero && !ip.TransformationMatrix.isNaN_Or_Infinity)
				trans = ip.TransformationMatrix.Transposed;
			else
			{
				if (!ip.Position.isNaN_Or_Infinity && !ip.Axis.isNaN_Or_Infinity && !ip.Axis.isZeroVector)
				{
					// The plane through the origin normal to the axis gives the second frame
					// direction.
					Vec3 axis = ip.Axis.GetNormalized();
					CPlane cpl = new CPlane(axis, 0);

					// The orientation is projected into that plane so it is perpendicular to the
					// axis; without a usable orientation the plane's own basis vector is used.
					Vec3 d1 = (!ip.Orientation.isNaN_Or_Infinity && !ip.Orientation.isZeroVector) ? cpl.projectVector(ip.Orientation).GetNormalized() : cpl.BasisVector1;

					// Offset in axis direction
					double offset = Config.ApplicationSettings.ProjectFileXML_ImplantPosition_PositionOffsetInAxisDirection;
					// The shift is written back into ip.Position, so the caller's object keeps the
					// offset; with offset 2, axis (0,0,1) and position (10,0,0) the position
					// becomes (10,0,2).
					if (!double.IsNaN(offset) && !double.IsInfinity(offset) && offset != 0)
						ip.Position += axis * offset;
					Vec3 axisOcclusal = ic.SelectedAxisOcclusal;
                    Vec3 axisAsymmetric = ic.SelectedAxisAsymmetric;

                    // Maps the frame (origin, d1, axis) onto the position, so the implant's local
                    // axis lands on the planned axis.
                    trans = Matrix4.TransformationToCoordinateSystem(Vec3.Zero, d1, axis, ip.Position);

					if (!axisOcclusal.isNaN_Or_Infinity && !axisOcclusal.isZeroVector)
					{
						// The library's occlusal and asymmetric axes are applied when the occlusal
						// axis differs from Z, or when a real orientation was given. A Z occlusal
						// axis with no orientation needs no correction.
						if (!axisOcclusal.Equals(Vec3.AxisZ) || (!ip.Orientation.isNaN_Or_Infinity && !ip.Orientation.isZeroVector))
						{
							// The library frame is multiplied on the left of trans, adding the
							// library's own axis convention to the placement.
							trans = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisAsymmetric, axisOcclusal) * trans;
						}
					}
				}
			}


			List<ToothPart> listOfParts = null;
			// A positive 3x3 determinant rejects mirrored and collapsed matrices as well as zero
			// and NaN ones.
			if (!trans.isZero && !trans.isNaN_Or_Infinity && trans.Det3 > 0)
			{
                try
                {
                    if (ip.ImportImplantGeometry == null)
                    {
                        // A null result here falls through to the exception below unless
                        // ImplantConfig already warned, in which case it returns null without a
                        // second message.
                        listOfParts = ic.LoadPartsByPassConfiguationFilesAndApplyPositionAxisRotation(sceneToAddTo, trans);
                        if (listOfParts == null && (ic.WarningDisplayed || ic.WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart)) return null;
                    }
                    else
                    {
                        // Imported geometry cannot be used when any regulatory market compliance
                        // is required for abutment CAD.
                        if (Config.ApplicationSettings.RegulatoryMarketComplianceRequiredForAbutmentCAD.Count > 0)
                        {
                            // Log the issue
                            DentalConfig.ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryNotAllowedForToothDueToImportImplantGeometry : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
                            // Show an error message box
                            SolverenMessageBox.Show((ConfigBase.Translation.StringFormat("AbutmentDesignRegulatoryClearanceMissing", dt.ToothNumberForDisplay, string.Join(", ", Config.ApplicationSettings.RegulatoryMarketComplianceRequiredForAbutmentCAD), ic.DisplayInformationDescriptorForSelected)), ConfigBase.Translation["ImplantConfig.NotAllowedForTooth.Title"]);
                            // Return null since the library cannot be applied for this tooth
                            return null;
                        }

                        Vec3 axisScrew = ip.ImportGeometryAxisScrew;

                        listOfParts = new List<ToothPart>();
                        // The geometry file name is taken relative to the jaw's project directory.
                        ToothPart tp = new ToothPart(ToothPartType.AbutmentSupport, sceneToAddTo, dt.Jaw.ProjectDir + @"\" + ip.ImportImplantGeometry);
                        // The screw axis from the position, (0,0,1) for pin-data imports, is
                        // turned by trans and normalized to give the part's occlusal axis.
                        tp.AxisOcclusal = trans.MultDirMatrix(axisScrew).GetNormalized();
                        // An empty library entry is set so later code finds a selected entry even
                        // though no library was used.
                        ic.SelectedLibraryEntry = new ImplantLibraryEntry();

                        // The placement matrix is kept in the mesh data under this key for the
                        // part loaded from file.
                        tp.SetMeshData_Matrix4("ImplantMatrixOnFileLoad", trans);

                        if (ip.ImportGeometryInvertMesh)
                            tp.InvertMeshOrientation();
                        listOfParts.Add(tp);
                    }

                    // Both an empty list and a null one end in the catch block, which reports the
                    // entry as incomplete.
                    if (listOfParts == null || listOfParts.Count == 0)
                        throw new Exception("LoadPartsAndApplyPositionAxisRotation returned nothing");

                    // Each part is tagged as loaded from an implant position so later code can
                    // tell it apart.
                    foreach (ToothPart tp in listOfParts)
                        tp.SetMeshData_Int("ImplantPartLoadedByImplantPositionXml", 1);
                    // The tooth only gets the new configuration after all parts were loaded and
                    // tagged.
                    dt.ImplantConfig = ic;
                    DentalConfig.ErrorReporting.AddSessionEvent("ImplantLibraryEntryLoaded : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
                }
                catch (Exception)
                {
                    DentalConfig.ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryIncomplete : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorImplantLibraryEntryIncomplete"] + " : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
                    return null;
                }
			}
			else
			{
				DentalConfig.ErrorReporting.AddSessionEvent("ErrorImplantLibraryEntryInvalidMatrix : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
				SolverenMessageBox.Show(ConfigBase.Translation["ImplantLibraryEntryInvalidMatrix"] + " : " + ip.Library + ":" + ip.Type + ":" + ip.Subtype + " Tooth:" + dt.ToothNumber);
				return null;
			}
			return listOfParts;
		}
		
		/// <summary>
		/// Maps a number below 109 to 139 minus it and any other to it minus 68; for example 101
		/// gives 38 and 111 gives 43.
		/// </summary>
		private static int GetFakeToothNumber(int dtNumber)
		{
			if (dtNumber < 109)
				return 139-dtNumber;
			return dtNumber - 68;
		}

		/// <summary>
		/// Sets the jaw's preselected tooth library to the file's Default only when that library
		/// exists and can be used as default; otherwise it shows one message and leaves the jaw
		/// unchanged.
		/// </summary>
		private static void ApplyToothLibraryPreselection(Jaw jawToAddTo, string libraryPreselectionFile)
		{		
			XmlSerializer sl = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.ToothLibraryPreselection));
			// The file is opened read-only with ReadWrite sharing, so it can be read while another
			// process has it open for writing.
			using (var fs = new FileStream(libraryPreselectionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
			    ProjectFileXML.ToothLibraryPreselection ts = (ProjectFileXML.ToothLibraryPreselection)sl.Deserialize(fs);
			    ToothLibrary toothLibrary = ToothLibrary.Find(ts.Default);
			    if (toothLibrary == null) {
				    SolverenMessageBox.Show(ConfigBase.Translation["ToothLibraryNotFound"] + ts.Default);
				    return;
			    }
			
			    if (!toothLibrary.CanBeUsedAsDefault) {
				    // A library whose unlock state is unknown (null) is treated as unlocked, so it
				    // is reported as incomplete rather than locked.
				    if (!(toothLibrary.IsUnlocked ?? true)) {
					    SolverenMessageBox.Show(ConfigBase.Translation["LibraryLocked"] + ": " + ts.Default);
				    } else {
					    SolverenMessageBox.Show(ConfigBase.Translation["LibraryIncomplete"] + ": " + ts.Default);
				    }
				    return;
			    }
			
			    jawToAddTo.PreselectedToothLibrary = ts.Default;
		    }
		}
		
		/// <summary>
		/// Runs in three phases: collect the target file for each part type, ask for and copy scans
		/// into them, then import implant pin data if any implant teeth were found.
		/// </summary>
		private static void ImportFromExternalSource(String projectFile, ProjectFileXML.Treatment prj)
		{		
			Dictionary<ToothPartType, string> files = new Dictionary<ToothPartType, string>();
			// The base path is the project file without extension, so "dir\case.xml" gives targets
			// such as "dir\case.stl" and "dir\case-gingiva.stl".
			String tFile = Path.GetDirectoryName(projectFile) + @"\" + Path.GetFileNameWithoutExtension(projectFile);			
			files.Add(ToothPartType.UnsegmentedJaw, tFile + ".stl");
			
			List<int> implantPositionsToLoad = new List<int>();
			string lastDir = null;
			CoordinateSystem impScanCoordinateSystem = CoordinateSystem.OpticalModelScan;
			
			foreach(ProjectFileXML.Tooth t in prj.Teeth)
			{
				// Each part type is added once, however many teeth ask for it, since the
				// dictionary would reject a second key.
				if (t.SeparateGingivaScan == true && !files.ContainsKey(ToothPartType.Gingiva))
					files.Add(ToothPartType.Gingiva, tFile + "-gingiva.stl");
				if (t.SituScan && !files.ContainsKey(ToothPartType.SituScan))
					files.Add(ToothPartType.SituScan, tFile + "-situ.stl");
				// A waxup tooth needs a separate waxup scan unless SeparateWaxupScan is explicitly
				// false.
				if (ReconstructionTypeCollection.Waxups.Contains(t.ReconstructionType) && (t.SeparateWaxupScan ?? true) && !files.ContainsKey(ToothPartType.WaxupScan))
					files.Add(ToothPartType.WaxupScan, tFile + "-waxup.stl");
				if (t.ReconstructionType == ReconstructionType.Antagonist && !files.ContainsKey(ToothPartType.Antagonist))
					files.Add(ToothPartType.Antagonist, tFile + "-antagonist.stl");

				// Implant teeth either get their numbers collected for position import or, with
				// position import off, request a single marker scan.
				if ((t.ImplantType == ImplantType.CustomAbutment || t.ImplantType == ImplantType.WithoutAbutment)) 
				{
					if (Config.ApplicationSettings.DoImportWithImplantPositions)
					{
						implantPositionsToLoad.Add(t.Number);
					}
					else if (!files.ContainsKey(ToothPartType.ScanAbutmentScan))
					{
						files.Add(ToothPartType.ScanAbutmentScan, tFile + "-marker.stl");
					}
				}
			}
			
			if (implantPositionsToLoad.Count > 0)
			{
				// Answer 0 (same scanner) keeps optical model coordinates and adds no marker scan;
				// answers 1 and 2 switch to implant measurement coordinates and add the marker
				// scan.
				int ret = MultiMessageBox.Show(ConfigBase.Translation["SelectImplantPositionImportMode"], new string[] { "ImportFromSameScanner", "ImportFromDifferentScanners", "ImportFromDifferentScannersWithRegistrationObject" });
				if (ret > 0)
				{
					impScanCoordinateSystem = CoordinateSystem.ImplantMeasurement;
					
					// The marker key can only exist when position import is off, and then no
					// positions are collected, so this Add cannot meet a duplicate.
					files.Add(ToothPartType.ScanAbutmentScan, tFile + "-marker.stl");
					
					string fileImplantReferenceObjectForRegistration = tFile + "-implantreference.stl";
					// For different scanners without a registration object, an earlier reference
					// object file may be deleted after confirmation.
					if (ret == 1 && File.Exists(fileImplantReferenceObjectForRegistration) && SolverenMessageBox.Show(ConfigBase.Translation["DeletePreviouslyImportedReferenceObject"], "", MessageBoxButton.YesNo) == MessageBoxResult.Yes )
					{
						File.Delete(fileImplantReferenceObjectForRegistration);
					}
					// Only answer 2 asks for a reference object scan for registration.
					if (ret == 2)
					{
						files.Add(ToothPartType.ImplantReferenceObjectForRegistration, fileImplantReferenceObjectForRegistration);
					}
				}
			}

			foreach (ToothPartType tp in files.Keys)
			{
				String file = files[tp];
				if (File.Exists(file))
				{
					// Keep (0) skips this type, Abort (2) ends the whole import including the
					// implant position step, and Replace (1) goes on to the file dialog.
					int ret = MultiMessageBox.Show(ConfigBase.Translation["ScanAlreadyExistsOfType"] + " " + ConfigBase.Translation[tp.ToString()], new string[] { "KeepMesh", "ReplaceMesh", "AbortImport" });
					if (ret == 0) 
						continue;
					else if (ret == 2) 
						return;
				}

				String msg = ConfigBase.Translation["PleaseSelectFileToLoadFor"] + " " + ConfigBase.Translation[tp.ToString()];
                String[] files2 = Scene.GetMeshFilenamesFromDialog(msg, true, true, Path.GetDirectoryName(projectFile));
				// Cancelling the dialog skips this type and leaves any existing file untouched.
				if (files2 == null || files2.Length == 0) 
                    continue;

                using (new HourGlassHolder())
				{
                    // many files: merge them into one mesh and save it into the project
                    if (files2.Length > 1)
                    {
                        try
                        {
                            using (new HourGlassHolder())
                            {
			                    using (Viewer v = new Viewer())
			                    {
				                    using (ViewerObject target = new ViewerObject(v))
				                    {
					                    foreach (var file2 in files2)
					                    {
						                    try
						                    {
                                                // encrypted files cannot be merged
                                                if (file2.ToLowerInvariant().EndsWith(".sdfa") || file2.ToLowerInvariant().EndsWith(".drmsdfa") || file2.ToLowerInvariant().EndsWith(".csdfa")) 
										            throw new Exception();
                                                using (ViewerObject temp = new ViewerObject(v, file2, false, false))
                                                {
                                                    // Empty meshes are skipped the same way, so the
                                                    // other selected files are still merged.
                                                    if (temp.VertexCount == 0)
                                                        throw new Exception("Empty mesh");
                                                    target.CopyIntoMesh(temp, true);
                                                    // The folder of the last loaded file becomes the
                                                    // start folder for the pin data dialog.
                                                    lastDir = Path.GetDirectoryName(Path.GetFullPath(file2));
                                                }
						                    }
						                    catch (MeshFileIOInvalidEncryptionExceptionDotNet e)
						                    {
							                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + ":" + file2 + " [Error-Details: " + e.Message + "]", msg);
						                    }
						                    catch (MeshFileIOExceptionDotNet e)
						                    {
							                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + file2 + " [Error-Details: " + e.Message + "]", msg);
						                    }
						                    catch (Exception e)
						                    {
                                                DentalConfig.ErrorReporting.HandleException(e, !(e is SystemException) && !(e is SE_ExceptionDotNet));
							                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + file2 + " [Error-Details: " + e.Message + "]", msg);
						                    }
					                    }

					                    // Nothing is written when no selected file added vertices.
					                    if (target.VertexCount > 0)
					                    {
                                            try
                                            {
                                                // The merged mesh is saved in PLY format to the
                                                // target path; a non-OK result is turned into the
                                                // error message.
                                                if (target.SaveToFile(MeshFileFormat.ply, file) != RetVal.OK)
                                                {
                                                    throw new Exception();
                                                }
                                            }
                                            catch (Exception)
						                    {
							                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorCopyingFileToProjectDir"]);
						                    }
					                    }
				                    }
			                    }
                            }
                        }
                        catch (Exception)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["ErrorCopyingFileToProjectDir"]);
                        }
                    }
                    else // ONE FILE
                    {
		                try
		                {
			                // A single file is copied as is, overwriting the target.
			                File.Copy(files2[0], file, true);
			                lastDir = Path.GetDirectoryName(Path.GetFullPath(files2[0]));
		                }
		                catch (Exception)
		                {
			                SolverenMessageBox.Show(ConfigBase.Translation["ErrorCopyingFileToProjectDir"] + " : " + files2[0] + " -> " + file);
		                }
	                }
	            }
            }
			
			if (implantPositionsToLoad.Count > 0)
			{
				FolderBrowserDialog fd;
				string[] files2;
				// Asks again until a folder holds at least one implant_pin_data_*.xml file or the
				// dialog is cancelled, which leaves files2 null.
				while (true)
				{
					fd = new FolderBrowserDialog();
					fd.Description = ConfigBase.Translation["SelectFolderWithImplantPinData"];
					if (lastDir != null)
						fd.SelectedPath = lastDir;
					fd.ShowNewFolderButton = false;
					if (fd.ShowDialog() == SysForm.DialogResult.OK)
					{
						files2 = Directory.GetFiles(fd.SelectedPath, "implant_pin_data_*.xml", SearchOption.TopDirectoryOnly);
						if (files2.Length > 0)
							break;
						else
							SolverenMessageBox.Show(ConfigBase.Translation["DirectoryDoesntContainSuitableImplantPositionFiles"]);
					}
					else
					{
						files2 = null;
						break;
					}
				}
				
				if (files2 != null)
				{
					// Holds a sticky overwrite answer: null asks per file, false skips every later
					// existing file, true overwrites them all.
					bool? overwriteAnswer = null;
					
					foreach (String file in files2)
					{
						String[] tok = Path.GetFileNameWithoutExtension(file).Split('_');
						// The tooth number is the last underscore-separated token of the file
						// name, so "implant_pin_data_21" gives 21, converted to FDI.
						int toothNumberFDI = I18nProvider.GetToothNumberFDI(int.Parse(tok[tok.Length - 1]));

						// A file for an unexpected tooth is still imported after the message;
						// expected teeth are removed from the list so any left over can be
						// reported at the end.
						if (!implantPositionsToLoad.Contains(toothNumberFDI))
						{
							SolverenMessageBox.Show(ConfigBase.Translation["ImplantPositionFoundForToothButIsNotDefinedAccordinglyInDentalDB"] + " " + I18nProvider.GetToothNumberForDisplay(toothNumberFDI));
						}
						else
						{
							implantPositionsToLoad.Remove(toothNumberFDI);
						}
						
						ProjectFileXML.Implant implant = null;

						XmlSerializer sx = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.Implant));
						try
						{
							using (StreamReader sr = new StreamReader(file))
							{
								// Any read or format error leaves implant null and is reported
								// below as an invalid file.
								implant = (ProjectFileXML.Implant)sx.Deserialize(sr);
							}
						}
						catch (Exception)
						{
						}

						if (implant == null)
						{
							SolverenMessageBox.Show(ConfigBase.Translation["InvalidImplantXMLFileFormat"] + " " + file);
							continue;
						}

						ProjectFileXML.ImplantPosition ip = new ProjectFileXML.ImplantPosition();
						if (string.IsNullOrEmpty(implant.System))
							ip.Library = null;
						else ip.Library = Config.ApplicationSettings.ImplantPinDataLibraryImportPrefix + implant.System;
						ip.CoordinateSystem = impScanCoordinateSystem;
						ip.Axis.x = implant.AxisI;
						ip.Axis.y = implant.AxisJ;
						ip.Axis.z = implant.AxisK;
						ip.Position.x = implant.OriginI;
						ip.Position.y = implant.OriginJ;
						ip.Position.z = implant.OriginK;
						ip.Orientation.x = implant.OrientationI;
						ip.Orientation.y = implant.OrientationJ;
						ip.Orientation.z = implant.OrientationK;
						// A usable orientation is replaced by its cross product with the axis,
						// turning it a quarter turn around the axis.
						if (!ip.Orientation.isNaN_Or_Infinity && !ip.Orientation.isZeroVector)
							ip.Orientation = ip.Axis.Cross(ip.Orientation);

						// Sets the screw axis along local Z and the type to "default" for every
						// pin-data import.
						ip.ImportGeometryAxisScrew = new Vec3(0, 0, 1);
						ip.Type = "default";

						XmlSerializer se = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.ImplantPosition));
						// One position file per tooth, for example "dir\case-21.implantPosition".
						string ownPositionImportImplantFile = tFile + "-" + toothNumberFDI + ".implantPosition";
						if (File.Exists(ownPositionImportImplantFile))
						{
							if (overwriteAnswer == false) continue;
							else if (!overwriteAnswer.HasValue)
							{
								// No (0) skips this tooth, Yes (1) overwrites it, None (2) skips
								// it and all later ones, and All (3) overwrites it and all later
								// ones.
								int ret = MultiMessageBox.Show(ConfigBase.Translation["ImplantPositionAlreadyStoredForTooth"] + " " + I18nProvider.GetToothNumberForDisplay(toothNumberFDI) + "\n\n" + ConfigBase.Translation["ReplaceQuestion"], new string[] { "ImportOverwriteImplantNo", "ImportOverwriteImplantYes", "ImportOverwriteImplantNone", "ImportOverwriteImplantAll" });
								if (ret == 0)
								{
									continue;
								}
								if (ret == 2)
								{
									overwriteAnswer = false;
									continue;
								}
								else if (ret == 3)
								{
									overwriteAnswer = true;
								}
							}
						}

						try
						{
							using (StreamWriter sw = new StreamWriter(ownPositionImportImplantFile))
							{
								se.Serialize(sw, ip);
							}
						}
						catch (Exception)
						{
							SolverenMessageBox.Show(ConfigBase.Translation["ErrorImportingImplantPositionFile"]);
						}
					}
				}

				// Teeth still in the list had no pin data file and are named in one message.
				if (implantPositionsToLoad.Count > 0)
				{
					String t3 = "";
					foreach (int t in implantPositionsToLoad)
					{
						t3 += " " + I18nProvider.GetToothNumberForDisplay(t);
					}
					SolverenMessageBox.Show(ConfigBase.Translation["ImplantPositionNotFoundForTooth"] + t3);
				}
			}
		}

		/// <summary>
		/// Adjusts tooth fields of a freshly read treatment according to application settings; it
		/// only changes the objects passed in.
		/// </summary>
		public static void PritaTrajectFileApplyChangesRightAfterReading(ProjectFileXML.Treatment treatment)
		{
			foreach (ProjectFileXML.Tooth t in treatment.Teeth)
			{
				// Denture fields only apply to prosthetic teeth, and only when the matching
				// setting is on and a value is present.
				if (t.ReconstructionType == ReconstructionType.ProstheticTooth || t.ReconstructionType == ReconstructionType.ProstheticToothDuplicateDenture)
				{
					if (Config.ApplicationSettings.PritaTrajectApplyDentureImplantType && !string.IsNullOrWhiteSpace(t.DentureImplantType))
					{
						t.ImplantTypeForXmlDeserialization = t.DentureImplantType;
					}
					if (Config.ApplicationSettings.PritaTrajectApplyDentureScanAbutmentScan && t.DentureScanAbutmentScan.HasValue)
					{
						t.ScanAbutmentScan = t.DentureScanAbutmentScan.Value;
					}
				}
				// The ball attachment mapping is checked for every tooth, after the denture fields
				// were copied.
				if (Config.ApplicationSettings.PritaTrajectImplantTypeBallAttachmentMapToStockAbutment && t.ImplantType == ImplantType.BallAttachment)
				{
					t.ImplantType = ImplantType.StockAbutment;
				}
			}
		}		
	}
}
