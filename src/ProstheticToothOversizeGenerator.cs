/*
 * Decides whether extra oversize surfaces should be produced for an adapted prosthetic base and
 * its prosthetic teeth, then produces and saves them as mesh files. The main method first deletes
 * surface files from an earlier run, using the file names that run recorded in the base's and
 * parts' mesh data. It then checks application settings, per-tooth construction parameters, the
 * license and, optionally, SLM merging, in that order, before any new mesh is built. Each saved
 * surface is recorded again in mesh data, so the next run can find and remove it. The license
 * check and the tooth-level prediction are standalone helpers; the main method calls the license
 * check itself.
 */
namespace EvreNor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Diagnostics;
	using System.IO;

	using DentalBaseDotNet;

	/// <summary>
	/// Holds only static methods and no fields; all state lives in the mesh data of the tooth parts
	/// and in the files next to the base's save file.
	/// </summary>
	public class ProstheticToothOversizeGenerator
	{
		/// <summary>
		/// Returns true before login (CustomerID 0) unless the debug feature check is on, because
		/// the license is not known yet. Returns false when the add-on feature is disabled or its
		/// validity date has passed. The shown paths never return null, but callers treat null as
		/// not allowed.
		/// </summary>
		public static bool? IsProstheticToothOversizeGeneratorAllowedByLicense(bool showUserNotificationMessage)
		{
			if (Viewer.CustomerID == 0 && !Config.ApplicationSettings.DebugFeatureCheck)
				return true; //don't block when we aren't logged in. since beta test start: allow everything before log in, we don't know the license yet!

			// A missing delegate is a setup error and throws rather than counting as unlicensed.
			if (Config.FeatureEnabledCheckDelegate == null)
				throw new InvalidProgramException("FeatureEnabledCheckDelegate==null");

			// Stays null when the feature has no end date, which counts as valid.
			DateTime? documentationValidUntil;
			// Only a date strictly earlier than the current UTC time counts as expired.
			if (Config.FeatureEnabledCheckDelegate("FullDentureOversizeOutputAddOn", out documentationValidUntil) == false ||
				(documentationValidUntil.HasValue && documentationValidUntil.Value < DateTime.UtcNow))
			{
				// The session event is recorded whether or not the user sees a message.
				DentalConfig.ErrorReporting.AddSessionEvent("Warning.FullDentureOversizeOutputAddOn.RequestedButNotActivated");
				if (showUserNotificationMessage)
				{
					// The inner formatted hint, which names the module, is passed as the argument
					// of the outer message text.
					DentalGUIHelper.SolverenNotification.Show(
						DentalConfig.ConfigBase.Translation.StringFormat("FullDentureOversizeOutputAddOn.RequestedButNotActivatedDueToMissingLicense.Text", DentalConfig.ConfigBase.Translation.StringFormat("ModuleNotActivatedCheckForUpdateHint", DentalConfig.ConfigBase.Translation["FullDentureOversizeOutputAddOnModule"])),
						DentalConfig.ConfigBase.Translation["FullDentureOversizeOutputAddOn.RequestedButNotActivated.Title"],
						System.Windows.MessageBoxImage.Exclamation);
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns null for a missing or empty base, false when no base surface file name is
		/// recorded, and true otherwise. It reads only the mesh data record and does not check that
		/// the file still exists.
		/// </summary>
		public static bool? DidPreviouslyGenerateOversizeSurfaceForBase(ToothPart tpBase)
		{
			if (tpBase == null || tpBase.TriangleCount == 0)
				return null;

			if (string.IsNullOrWhiteSpace(tpBase.GetMeshData_String("SavedAdditionalFullDentureOversizeSurfacesFileNameBase")))
				return false;

			return true;
		}

		/// <summary>
		/// Predicts from construction parameters alone whether the main method would treat this
		/// tooth as enabled. It ignores the license, the application settings that can switch off
		/// generation, the anchor mode and the SLM check, so a true result is not a guarantee.
		/// Returns null for a tooth that is not prosthetic or has no ProstheticTooth part.
		/// </summary>
		public static bool? WillOversizeSurfacesProbablyBeGeneratedAfterMerging(Tooth t)
		{
			if (t == null || t.ReconstructionType != ReconstructionType.ProstheticTooth || t[ToothPartType.ProstheticTooth] == null)
			{
				return null;
			}

			var rt = t.GetConstructionParamAsEnum(ConstructionParam.ProstheticProductionProcess, ProstheticProductionProcess.Default);
			var sa = t.GetConstructionParamAsEnum(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceMode, SaveAdditionalFullDentureOversizeSurfaceMode.Default);
			// Resolves a Default mode the same way as the main method: an Oversize production
			// process enables it, otherwise the application setting decides. An explicit Enabled
			// or Disabled always wins. Example: mode Default with process Oversize resolves to
			// Enabled.
			if (sa == SaveAdditionalFullDentureOversizeSurfaceMode.Default)
				sa = rt == ProstheticProductionProcess.Oversize ? SaveAdditionalFullDentureOversizeSurfaceMode.Enabled :
					(Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesByDefault ? SaveAdditionalFullDentureOversizeSurfaceMode.Enabled : SaveAdditionalFullDentureOversizeSurfaceMode.Disabled);

			if (sa == SaveAdditionalFullDentureOversizeSurfaceMode.Enabled)
			{
				// An offset that is NaN or not positive counts as disabled. An offset of 0.3 with
				// mode Enabled returns true; an offset of 0 returns false.
				var fOff = t.GetConstructionParam(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceOffset, false);
				if (!double.IsNaN(fOff) && fOff > 0)
				{
					double f = fOff;
					if (double.IsNaN(f) || f <= 0)
						return false;

					return true;
				}
			}

			return false;
		}

		//Creates overlap object and saves in SavedAdditionalFullDentureOversizeSurfacesFileName.
		//When tpBase already has SavedAdditionalFullDentureOversizeSurfacesFileName that will be deleted.
		//After that, when enabled, new fadeout objects will be created.
		public static RetVal GenerateAndSaveOversizeSurfaceIfRequiredAndPossible(ToothPart tpBase, string saveFileNameOfBase, Matrix4 MatrixToProductionCoordinateSystem, AsyncOperationWatchDog cancelationToken)
		{
			// Precondition: the part must be an AdaptedProstheticBase with triangles, otherwise
			// ArgumentException is thrown before anything is changed.
			if (tpBase == null || tpBase.TriangleCount == 0 || tpBase.PartType != ToothPartType.AdaptedProstheticBase)
				throw new ArgumentException(nameof(tpBase));

			// Relative old file names and every new output file are placed in this file's
			// directory.
			var baseOriginalFilePath = saveFileNameOfBase;

			//SavedAdditionalFullDentureOversizeSurfaces
			var oldFileNameBase = tpBase.GetMeshData_String("SavedAdditionalFullDentureOversizeSurfacesFileNameBase");
			// Collected below in discovery order without duplicates, then sorted; index i in the
			// generated list maps to teethParts[i - 1].
			var teeth = tpBase.Teeth;
			var teethWithOversizes = new List<Tooth>();
			var teethParts = new List<ToothPart>();
			// Runs whenever the key exists, even if blank. Tooth parts and the mesh data key are
			// removed first, so the record is gone even if the file delete fails.
			if (oldFileNameBase != null)
			{
				foreach (var t in teeth)
				{
					var tpo = t[ToothPartType.SavedAdditionalFullDentureOversizeSurface];
					tpo?.RemovePart();
				}

				tpBase.ClearMeshData("SavedAdditionalFullDentureOversizeSurfacesFileNameBase");

				try
				{
					if (!string.IsNullOrWhiteSpace(oldFileNameBase))
					{
						// Recorded names hold no folder, so they are resolved against the base
						// file's directory.
						if (!Path.IsPathRooted(oldFileNameBase))
							oldFileNameBase = Path.Combine(Path.GetDirectoryName(baseOriginalFilePath), oldFileNameBase);

						if (File.Exists(oldFileNameBase))
						{
							Viewer.LogPrintf("Deleting file SavedAdditionalFullDentureOversizeSurfacesFileNameBase: " + oldFileNameBase);
							try
							{
								// IO and access failures are only logged and cleanup goes on; any
								// other exception is reported through HandleException and the
								// method still continues.
								File.Delete(oldFileNameBase);
							}
							catch (IOException ex)
							{
								DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileFailed(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameBase + ", exc=" + ex.Message);
							}
							catch (UnauthorizedAccessException ex)
							{
								DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileFailed(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameBase + ", exc=" + ex.Message);
							}
						}
					}
				}
				catch (Exception ex)
				{
					DentalConfig.ErrorReporting.HandleException(new Exception("SavedAdditionalFullDentureOversizeSurfacesFileNameBase could not delete old file", ex), true);
				}
			}

			// Count of recorded teeth files, or -1 when none is stored; the unsuffixed key alone
			// raises it to at least 1.
			var teethCount = tpBase.GetMeshData_Int("SavedAdditionalFullDentureOversizeSurfacesFileNameTeethCount") ?? -1;
			if (tpBase.GetMeshData_String("SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth") != null)
				teethCount = Math.Max(teethCount, 1);

			if (teethCount > 0)
			{
				tpBase.ClearMeshData("SavedAdditionalFullDentureOversizeSurfacesFileNameTeethCount");
				// Starting at -1 visits the unsuffixed key first, then suffixes 0 through
				// teethCount. Example: teethCount 3 visits "...Teeth", "...Teeth0", "...Teeth1",
				// "...Teeth2" and "...Teeth3", which covers both naming schemes used when saving.
				for (int i = -1; i <= teethCount; i++)
				{
					var key = "SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth";
					if (i >= 0)
						key += i.ToString();
					var oldFileNameTeeth = tpBase.GetMeshData_String(key);
					// The key is cleared before the delete attempt, so a failed delete leaves an
					// orphaned file but no stale record.
					tpBase.ClearMeshData(key);

					try
					{
						if (!string.IsNullOrWhiteSpace(oldFileNameTeeth))
						{
							if (!Path.IsPathRooted(oldFileNameTeeth))
								oldFileNameTeeth = Path.Combine(Path.GetDirectoryName(baseOriginalFilePath), oldFileNameTeeth);
							if (File.Exists(oldFileNameTeeth))
							{
								Viewer.LogPrintf("Deleting file SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth: " + oldFileNameTeeth);
								try
								{
									File.Delete(oldFileNameTeeth);
									DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileDone(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameTeeth);
								}
								catch (IOException ex)
								{
									DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileFailed(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameTeeth + ", exc=" + ex.Message);
								}
								catch (UnauthorizedAccessException ex)
								{
									DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileFailed(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameTeeth + ", exc=" + ex.Message);
								}
							}
						}
					}
					catch (Exception ex)
					{
						DentalConfig.ErrorReporting.HandleException(new Exception("SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth could not delete old file", ex), true);
					}
				}
			}

			// Both suffix settings must be non-blank because they are appended to the output file
			// names; without them the base and teeth files would have no distinct names.
			var useNewCode = Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesAllowed && !string.IsNullOrWhiteSpace(Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesFileNameBase) && !string.IsNullOrWhiteSpace(Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesFileNameTeeth);
			if (useNewCode)
			{
				// A missing value does not equal UseOriginalAnchor, so only an explicit mode
				// disables generation here.
				var adaptMode = tpBase.GetMeshData_Int("ProstheticBaseAdaptToothPocketMode");
				if (adaptMode == (int)ProstheticBaseAdaptToothPocketMode.UseOriginalAnchor)
				{
					useNewCode = false; //do not use this code when UseOriginalAnchor is active. UseOriginalAnchor is different to the older AttachProstheticToothToBaseWithPartDistanceUnclamped and needs different calculations.
				}
			}

			if (useNewCode)
			{
				// When this setting is on, a production blank alignment object on any tooth stops
				// generation for the whole base.
				if (Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesSkipWithProductionBlankAlignmentObject)
				{
					var hasProductionBlankAlignmentObject = teeth.Any(t => t[ToothPartType.ProstheticProductionBlankAlignmentObject] != null);
					if (hasProductionBlankAlignmentObject)
						useNewCode = false;
				}
			}

			// Parts are also collected when old teeth files were recorded, even if generation is
			// off, so the per-part records cleared in the loop below get removed too.
			if (useNewCode || teethCount > 0)
			{
				foreach (var t in teeth)
				{
					if (t.ReconstructionType == ReconstructionType.ProstheticTooth)
					{
						// Merged bridge or wax-up parts are preferred; single prosthetic teeth and
						// merged pontics are the fallback. A merged part can belong to several
						// teeth, hence the Contains checks.
						var parts = t.GetAllPartsByType(ToothPartTypeCollection.MergedBridgesOrWaxups);
						if (parts.Count == 0)
							parts = t.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.ProstheticTooth, ToothPartType.MergedPontic));
						if (parts.Count > 0)
						{
							if (!teethWithOversizes.Contains(t))
								teethWithOversizes.Add(t);

							foreach (var tp in parts)
							{
								if (!teethParts.Contains(tp))
									teethParts.Add(tp);
							}
						}
					}
				}

				// Old files are already removed at this point; nothing new is written.
				if (teethParts.Count == 0 || teethWithOversizes.Count == 0)
				{
					return RetVal.NotPerformed; //probably NotOccluded or AlternativTooth, mesh probably does not have surfaces which are oversized for production
				}


				ToothSorter.SortTeethAlongJaw(teethParts); //must be sorted to match write order of DentalFile


				// Each part's own record is cleared only when it holds a non-blank name; failures
				// are handled like the base cleanup.
				foreach (var tp in teethParts)
				{
					var key = "SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth";
					var oldFileNameTeeth = tp.GetMeshData_String(key);

					try
					{
						if (!string.IsNullOrWhiteSpace(oldFileNameTeeth))
						{
							tp.ClearMeshData(key);

							if (!Path.IsPathRooted(oldFileNameTeeth))
								oldFileNameTeeth = Path.Combine(Path.GetDirectoryName(baseOriginalFilePath), oldFileNameTeeth);

							if (File.Exists(oldFileNameTeeth))
							{
								Viewer.LogPrintf("Deleting file SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth: " + oldFileNameTeeth);
								try
								{
									File.Delete(oldFileNameTeeth);
									DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileDone(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameTeeth);
								}
								catch (IOException ex)
								{
									DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileFailed(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameTeeth + ", exc=" + ex.Message);
								}
								catch (UnauthorizedAccessException ex)
								{
									DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurfaceCleanupOldFileFailed(OriginalFileName=" + baseOriginalFilePath + ", OldFile=" + oldFileNameTeeth + ", exc=" + ex.Message);
								}
							}
						}
					}
					catch (Exception ex)
					{
						DentalConfig.ErrorReporting.HandleException(new Exception("SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth could not delete old file", ex), true);
					}
				}
			}


			//retrieve config vars
			double baseOversizeOffset = 0;
			// Each setting starts at 0 and becomes the maximum over all enabled teeth, so the
			// strictest tooth wins for the whole base.
			double baseOversizeOffsetSafetyFactor = 0;
			double baseOversizeFading = 0;
			double baseOversizeMeshReductionQualityFactor = 0;
			int baseOversizeMaxTriangles = 0;
			int teethOversizeMaxTriangles = 0;
			if (useNewCode)
			{
				var additionalOversize = false;
				// Example: offsets 0.2 and 0.35 with safety factors 1.5 and NaN give offset 0.35
				// and factor 1.5. NaN parameters are skipped and leave the current maximum
				// unchanged.
				foreach (var t in teethWithOversizes)
				{
					var rt = t.GetConstructionParamAsEnum(ConstructionParam.ProstheticProductionProcess, ProstheticProductionProcess.Default);
					var sa = t.GetConstructionParamAsEnum(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceMode, SaveAdditionalFullDentureOversizeSurfaceMode.Default);
					if (sa == SaveAdditionalFullDentureOversizeSurfaceMode.Default)
						sa = rt == ProstheticProductionProcess.Oversize ? SaveAdditionalFullDentureOversizeSurfaceMode.Enabled :
							(Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesByDefault ? SaveAdditionalFullDentureOversizeSurfaceMode.Enabled : SaveAdditionalFullDentureOversizeSurfaceMode.Disabled);

					if (sa == SaveAdditionalFullDentureOversizeSurfaceMode.Enabled)
					{
						var fOff = t.GetConstructionParam(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceOffset, false);
						if (!double.IsNaN(fOff) && fOff > 0)
						{
							additionalOversize = true;
							baseOversizeOffset = Math.Max(baseOversizeOffset, fOff);

							var fOffSafetyFactor = t.GetConstructionParam(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceOffsetSafetyFactor, false);
							if (!double.IsNaN(fOffSafetyFactor))
								baseOversizeOffsetSafetyFactor = Math.Max(baseOversizeOffsetSafetyFactor, fOffSafetyFactor);

							var fOverSizeFading = t.GetConstructionParam(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceFadingToBoundary, false);
							if (!double.IsNaN(fOverSizeFading))
								baseOversizeFading = Math.Max(baseOversizeFading, fOverSizeFading);

							var fOverSizeMeshReduce = t.GetConstructionParam(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceMeshReductionQualityFactor, false);
							if (!double.IsNaN(fOverSizeMeshReduce))
								baseOversizeMeshReductionQualityFactor = Math.Max(baseOversizeMeshReductionQualityFactor, fOverSizeMeshReduce);

							var fOverSizeBaseTriangles = t.GetConstructionParam(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceMaxTrianglesOnBase, false);
							if (!double.IsNaN(fOverSizeBaseTriangles))
								baseOversizeMaxTriangles = Math.Max(baseOversizeMaxTriangles, (int)fOverSizeBaseTriangles);

							var fOverSizeTeethTriangles = t.GetConstructionParam(ConstructionParam.SaveAdditionalFullDentureOversizeSurfaceMaxTrianglesOnTeeth, false);
							if (!double.IsNaN(fOverSizeTeethTriangles))
								teethOversizeMaxTriangles = Math.Max(teethOversizeMaxTriangles, (int)fOverSizeTeethTriangles);
						}
					}
				}

				// When no tooth has mode Enabled with a positive offset, generation is skipped and
				// the method returns NotPerformed.
				if (!additionalOversize || double.IsNaN(baseOversizeOffset) || baseOversizeOffset <= 0)
				{
					useNewCode = false; //no teeth oversize enabled
				}
			}

			if (useNewCode)
			{
				// Checked only after all other conditions have passed, so the license notification
				// appears only when generation would otherwise run.
				var lic = IsProstheticToothOversizeGeneratorAllowedByLicense(true);
				if (!(lic ?? false))
				{
					useNewCode = false;
					return RetVal.LicenseError;
				}
			}

			if (useNewCode)
			{
				// Applies only to parts spanning more than one tooth; an unknown optimization flag
				// counts as not optimized. The first failing part aborts with a notification, and
				// no new file is written.
				foreach (var tp in teethParts.ToList())
				{
					if (Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesRequireSLMMerge && tp.Teeth.Count > 1)
					{
						if (!(tp.MergedPartIsSLMOptimized ?? false))
						{
							DentalConfig.ErrorReporting.AddSessionEvent("ErrorCreatingFullDentureOversizeSurfaceDueToMissingSLMOptimization(" + tp.Name + ")");
							DentalGUIHelper.SolverenNotification.Show(DentalConfig.ConfigBase.Translation["SavedAdditionalFullDentureOversizeSurface.Failed.RequireSLMMerging"], DentalConfig.ConfigBase.Translation["SavedAdditionalFullDentureOversizeSurface.Failed"], System.Windows.MessageBoxImage.Error, true);
							return RetVal.MergedMeshNotSLMOptimized;
						}
					}
				}
			}

			if (useNewCode)
			{
				using (new BenchmarkToken("SaveAdditionalFullDentureOversizeSurfaces"))
				{
					try
					{
						// generate oversize objects
						if (teethParts != null)
						{
							// The unscaled offset is kept for the simplification tolerance; the
							// surface offset includes the safety factor. Example: 0.35 with factor
							// 1.5 gives 0.525; a factor of 0 or less leaves 0.35.
							var calculationOffset = baseOversizeOffset;
							var offset = calculationOffset * (baseOversizeOffsetSafetyFactor > 0 ? baseOversizeOffsetSafetyFactor : 1);
							var fading = baseOversizeFading;

							var oversizes = (List<ViewerObject>)null;
							try
							{
								DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", Status='Running')");
								using (new BenchmarkToken("SaveAdditionalFullDentureOversizeSurfaces_CreateDentureOversizeSurface"))
								{
									// The result is expected to hold the base surface first, then
									// one surface per part in sorted teethParts order.
									oversizes = ToothObject.CreateDentureOversizeSurface(tpBase, teethParts, offset, fading, Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesApproximateMinimalWidthOfMeshes, tpBase.AxisOcclusal, cancelationToken);
								}

								// Cancellation is checked after creation and after each
								// simplification; the finally block still disposes the meshes.
								if (cancelationToken != null && cancelationToken.CancellationPending)
									return RetVal.Cancelled;

								if (oversizes != null && oversizes.Count > 0)
								{
									// A count mismatch would misassign surfaces to parts; the
									// exception is wrapped below and ends as InternalError.
									if (oversizes.Count != (teethParts.Count + 1))
										throw new Exception("oversizes.Count=" + oversizes.Count + " does not match expected count: " + (teethParts.Count + 1));

									// Clears the margin entry for every tooth number first, so
									// margins from teeth that are no longer present do not
									// survive.
									if (Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesConstructionInfoWriteProstheticBaseOversizeMargin)
									{
										//write empty data to delete all entries
										Tooth.AllToothNumbers.ToList().ForEach(tn =>
										{
											tpBase.SetMeshData_PointArray("SavedAdditionalFullDentureOversizeSurfacesTeethMargin_Tooth" + tn.ToString(), null, saveToDisk: true);
										});
									}

									//get all closed boundaries, save in ProstheticBase
									for (var i = 0; i < oversizes.Count; ++i)
									{
										var oversize = oversizes[i];
										var isBase = i == 0;
										var part = isBase ? tpBase : teethParts[i - 1];
										var savedFileName = part.SaveFileName;
										// Example: base saved in folder D, part SaveFileName
										// "Upper.obj", suffix "_os.obj" gives D\Upper_os.obj.
										var fileNameOfTeeth = Path.Combine(Path.GetDirectoryName(baseOriginalFilePath), Path.GetFileNameWithoutExtension(savedFileName));
										if (isBase)
										{
											fileNameOfTeeth += Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesFileNameBase;

											if (baseOversizeMaxTriangles > 0)
											{
												DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", TriangleCount=" + oversize.TriangleCount.ToString() + ", Status ='SimplifyingResult')");
												// Tolerance is the unscaled offset times the
												// reduction factor, with baseOversizeMaxTriangles as
												// the triangle limit.
												oversize.MeshSimplificationQuadricEdgeCollapse(calculationOffset * baseOversizeMeshReductionQualityFactor, 1, baseOversizeMaxTriangles, true, FeatureLabel.None, FeatureLabel.None, FeatureLabel.None, int.MaxValue, cancelationToken);
											}
										}
										else
										{
											fileNameOfTeeth += Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesFileNameTeeth;

											if (teethOversizeMaxTriangles > 0)
											{
												DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", TriangleCount=" + oversize.TriangleCount.ToString() + ", Status='SimplifyingResult')");
												// The teeth limit is scaled by this part's tooth
												// count over 14 in integer arithmetic, multiplying
												// first: 28000 with 3 teeth gives 6000; 1000 with 1
												// tooth gives 71.
												oversize.MeshSimplificationQuadricEdgeCollapse(calculationOffset * baseOversizeMeshReductionQualityFactor, 1, teethOversizeMaxTriangles * part.Teeth.Count / 14, true, FeatureLabel.None, FeatureLabel.None, FeatureLabel.None, int.MaxValue, cancelationToken);
											}
										}

										if (cancelationToken != null && cancelationToken.CancellationPending)
											return RetVal.Cancelled;

										if (Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesConstructionInfoWriteProstheticBaseOversizeMargin)
										{
											//get teeth numbers for margins
											var teethNumbers = part.TeethSortedAlongJaw.Select(t => t.ToothNumber).ToList();
											var tni = 0;

											// Margins are written only for teeth parts.
											if (!isBase && tni < teethNumbers.Count) //not for base: We don't know which boundaries belong to which tooth. Or for invalid count of margins: 
											{
												var bwBase = MeshWay.GetAllBoundaries(oversize, true /*sortForLongestFirst*/);
												if (bwBase != null && bwBase.Any())
												{
													// Boundaries are taken longest first and paired with
													// tooth numbers in jaw order; surplus boundaries
													// fail a trace assertion and are dropped.
													foreach (var bw in bwBase.OrderByDescending(m => m.Count))
													{
														if (tni >= teethNumbers.Count)
														{
															Trace.Fail("Could not store all oversize margins because we ran out of tooth numbers for this bridge");
															break;
														}
														var tn = teethNumbers[tni++];

														// Margins are stored on the base part, keyed by
														// tooth number, as vertex positions.
														tpBase.SetMeshData_PointArray("SavedAdditionalFullDentureOversizeSurfacesTeethMargin_Tooth" + tn.ToString(), bw.Select(v => v.Position).ToList(), saveToDisk: true);
													}
												}
											}
										}

										// The info file sits in the base directory and takes the
										// oversize file's name with a .txt extension.
										var constructionInfoFileName = Path.GetDirectoryName(baseOriginalFilePath) + "\\" + Path.GetFileNameWithoutExtension(fileNameOfTeeth) + ".txt";
										try
										{
											// A leftover output file must be removed, and failure
											// is rethrown with the file name; failure to delete
											// the info file is ignored.
											if (File.Exists(fileNameOfTeeth))
												File.Delete(fileNameOfTeeth);
											if (File.Exists(constructionInfoFileName))
											{
												try
												{
													File.Delete(constructionInfoFileName);
												}
												catch { } //does not matter
											}
										}
										catch (IOException ex)
										{
											throw new IOException("SaveAdditionalFullDentureOversizeSurfacesFileName error: " + fileNameOfTeeth, ex);
										}
										catch (UnauthorizedAccessException ex)
										{
											throw new UnauthorizedAccessException("SaveAdditionalFullDentureOversizeSurfacesFileName error: " + fileNameOfTeeth, ex);
										}
										catch (Exception ex)
										{
											throw new Exception("SaveAdditionalFullDentureOversizeSurfacesFileName error: " + fileNameOfTeeth, ex);
										}

										var constructionInfo = "Generated SaveAdditionalFullDentureOversizeSurfaces Oversize Surface by software " + Config.ApplicationSettings.VendorProductNameAndEngineBuild + Environment.NewLine;
										// Local time to the minute, formatted
										// culture-independently.
										var timestamp = DateTime.Now.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
										constructionInfo += "SaveTime:" + timestamp + Environment.NewLine;
										constructionInfo += "BasePart" + i.ToString() + ": " + tpBase.Name + Environment.NewLine;
										constructionInfo += "OversizedPart" + i.ToString() + ": " + part.Name + Environment.NewLine;
										constructionInfo += "PartFile:" + baseOriginalFilePath + Environment.NewLine;
										constructionInfo += "OversizeSurfaceFile:" + fileNameOfTeeth + Environment.NewLine;
										// Invariant culture with up to three decimals: 0.525
										// prints as "0.525" and 0.5 as "0.5".
										constructionInfo += "OversizeSurfaceOffset:" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", offset) + Environment.NewLine;
										constructionInfo += "OversizeSurfaceFading:" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}", fading) + Environment.NewLine;

										// Only the file name is stored; cleanup resolves it
										// against the base directory.
										var fileNameOfTeethWithoutFolder = Path.GetFileName(fileNameOfTeeth);
										if (isBase)
											tpBase.SetMeshData_String("SavedAdditionalFullDentureOversizeSurfacesFileNameBase", fileNameOfTeethWithoutFolder);
										else
										{
											// Overwritten for each part, so it ends equal to the
											// number of teeth parts. With exactly one part the
											// unsuffixed key is used, otherwise suffixes 1 to n.
											tpBase.SetMeshData_Int("SavedAdditionalFullDentureOversizeSurfacesFileNameTeethCount", i);
											if (oversizes.Count == 2)
											{
												tpBase.SetMeshData_String("SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth", fileNameOfTeethWithoutFolder);
											}
											else
											{
												tpBase.SetMeshData_String("SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth" + i.ToString(), fileNameOfTeethWithoutFolder);
											}

											// The part also keeps its own record, which the
											// per-part cleanup loop reads.
											part.SetMeshData_String("SavedAdditionalFullDentureOversizeSurfacesFileNameTeeth", fileNameOfTeethWithoutFolder);
										}

										try
										{
											// Confidentiality is copied from the base to each
											// surface before saving.
											if (tpBase.IsConfidential)
												oversize.IsConfidentialActivateNow();
											DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", TriangleCount=" + oversize.TriangleCount.ToString() + ", Status='SavingFile')");
											// Saved in the production coordinate system; any
											// result other than OK becomes an IOException. The
											// mesh data records above are already set even if this
											// save fails.
											RetVal rv = oversize.SaveToFile(MeshFileFormat.Default, fileNameOfTeeth, MatrixToProductionCoordinateSystem);
											if (rv != RetVal.OK)
											{
												DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", Status='ErrorSavingFile')");
												throw new IOException("Save failed, rv=" + rv.ToString());
											}
											DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", Status='SavedFile')");

											// The info file is optional, and write failures are
											// ignored.
											if (Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesAllowedWriteTextFile)
											{
												try
												{
													File.WriteAllText(constructionInfoFileName, constructionInfo);
												}
												catch //does not matter
												{
												}
											}
										}
										catch (IOException ex)
										{
											// Each failure logs ErrorSavingFile and rethrows
											// wrapped with the file name; the outer handlers wrap
											// it again and turn it into InternalError.
											DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", Status='ErrorSavingFile')");
											throw new IOException("SavedAdditionalFullDentureOversizeSurfacesFileName error: " + fileNameOfTeeth, ex);
										}
										catch (UnauthorizedAccessException ex)
										{
											DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", Status='ErrorSavingFile')");
											throw new UnauthorizedAccessException("SavedAdditionalFullDentureOversizeSurfacesFileName error: " + fileNameOfTeeth, ex);
										}
										catch (Exception ex)
										{
											DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", OversizeFileName='" + fileNameOfTeeth + "'" + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", Status='ErrorSavingFile')");
											throw new Exception("SavedAdditionalFullDentureOversizeSurfacesFileName error: " + fileNameOfTeeth, ex);
										}
									}
									// OK is returned only after every surface has been saved.
									return RetVal.OK;
								}

								// A null or empty result is treated as a generation failure.
								throw new Exception("oversizes is empty");

							}
							catch (UserBreakException)
							{
								// UserBreakException passes through both catch layers unchanged
								// and is the only exception that can leave this block.
								throw;
							}
							catch (Exception ex)
							{
								DentalConfig.ErrorReporting.AddSessionEvent("CreateAdditionalFullDentureOversizeSurface(OriginalFileName=" + baseOriginalFilePath + ", Offset=" + offset.ToString() + ", Fading=" + fading.ToString() + ", Status='ErrorCreatingOversize')");
								throw new Exception("SaveAdditionalFullDentureOversizeSurfaces crash", ex);
							}
							finally
							{
								// Runs on every exit, including success and cancellation, so no
								// generated mesh outlives the call.
								if (oversizes != null)
								{
									foreach (var os in oversizes)
										os?.Dispose();

									oversizes = null;
								}
							}
						}
					}
					catch (UserBreakException)
					{
						throw;
					}
					catch (Exception ex)
					{
						var tp_desc = tpBase.Name;
						// The failure is reported but not rethrown, and the method then returns
						// InternalError.
						DentalConfig.ErrorReporting.HandleException(new Exception("SaveAdditionalFullDentureOversizeSurfaces error", ex), false, "SaveAdditionalFullDentureOversizeSurfaces for Part=" + tp_desc);
					}
				}

				// Reached only after an error in the generation block has been handled.
				return RetVal.InternalError;
			}

			// Returned when generation is disabled; any old files were still cleaned up above.
			return RetVal.NotPerformed;
		}

	}

}
