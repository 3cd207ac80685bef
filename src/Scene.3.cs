/*
 * Loads tooth-part meshes from files picked in a dialog or given by path, with each synchronous
 * method paired with an async twin. Each synchronous wrapper calls its twin with useAwait false,
 * so the per-file load lambda runs inline; with useAwait true the lambda runs on Task.Run, or
 * through callFuncAsync when a helper is passed. Per-file errors are caught inside the file loop
 * and shown in a message box, so one failing file does not stop the others.
 * LoadToothPartByDialogAsync merges several chosen files into one part, while
 * LoadToothPartsByFileNamesAsync returns them as separate parts. Loaded parts get an identity
 * "LoadToothPartMatrix", a "LoadToothPartByDialog" value of 1 and, under the LoadToothPartSaveHash
 * setting, a file hash.
 */
using DentalConfig;
using System;
using System.IO;

namespace EvreNor
{
	using DentalBaseDotNet;
	using welnodor.Maintenance;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	partial class Scene
	{
		/// <summary>
		/// Get-only auto-property, so it can be assigned only inside a Scene constructor.
		/// </summary>
		public Viewer Viewer { get; }

		/// <summary>
		/// Returns null with filename left as "" when the async version yields no tuple; filename
		/// must be set first because an out parameter has to be assigned on every return path.
		/// </summary>
		public ToothPart LoadToothPartByDialog(string title, ToothPartType type, out string filename, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null)
		{
			filename = "";
			// With useAwait false, no await in the async method is reached, so the task is already
			// complete and GetResult returns on this thread without waiting for a continuation.
			var tuple = LoadToothPartByDialogAsync(title, type, defaultSelectionShowsTriangulatedFiles, projectDir, useAwait: false).ConfigureAwait(false).GetAwaiter().GetResult();
			if (tuple == null) return null;
			filename = tuple.Item2;
			return tuple.Item1;
		}

		/// <summary>
		/// Returns the part and its file name, or null when no file names come back, every file
		/// fails, the mesh is empty, or a name ending in the checked zip suffix is chosen.
		/// </summary>
		public async Task<Tuple<ToothPart, string>> LoadToothPartByDialogAsync(string title, ToothPartType type, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
		{
			List<ViewerObject> parts;
			ToothPart toothPart = null;
			string filenameWithComponents = "";
			// The lock is held across every await in the load and is released on each early return
			// as the using block exits.
			using ((base.GetAnimateDisabledLock())) {

				filenameWithComponents = "";

				// Image2D goes through its own dialog first; if that gives null, control falls
				// through to the mesh file dialog below.
				if (type == ToothPartType.Image2D)
				{
					Image2DPart image2dReturn = LoadImage2DByDialog(title, type, out filenameWithComponents);
					if (image2dReturn != null)
					{
						return new Tuple<ToothPart, string>(image2dReturn, filenameWithComponents);
					}
				}

				// In implant planning mode the dialog does not preselect final mesh files.
				var defaultSelectionShowsFinalMeshFiles = !Config.ApplicationSettings.ImplantPlanningMode;

				var fileNames = GetMeshFilenamesFromDialog(title, defaultSelectionShowsFinalMeshFiles, defaultSelectionShowsTriangulatedFiles, projectDir: projectDir, dateTimeSortRootDir: null, dateTimeSortRecursive: false);

				if (fileNames == null) return null;

				parts = new List<ViewerObject>();

				foreach (var fileName in fileNames)
				{
					try
					{
						// check if ALF Solveren zip file was passed by mistake and return if needed
						if (fileName?.ToLowerInvariant().EndsWith("mellavik.zip") == true)
						{
							return null;
						}

						// The hourglass is shown per file and cleared when this block exits, even
						// when the load throws.
						using (new HourGlassHolder())
						{
							// With two or more files and a non-zero CustomerID, the .sdfa,
							// .drmsdfa and .csdfa types are refused; for a.stl plus b.sdfa, b.sdfa
							// fails through the general catch and a.stl still loads alone.
							if (fileNames.Length > 1 && CustomerID != 0)
							{
								if (fileName.ToLowerInvariant().EndsWith(".sdfa") || fileName.ToLowerInvariant().EndsWith(".drmsdfa") || fileName.ToLowerInvariant().EndsWith(".csdfa"))
								{
									throw new Exception("This file type must be loaded separately");
								}
							}

							// An empty mesh is disposed before throwing, so the zero-vertex file
							// is reported like any other load failure and never reaches parts.
							Func<ToothPart> loadPartFunc = () =>
																											{
																												var part = new ToothPart(type, this, fileName);
                                                        if (part.VertexCount == 0)
                                                        {
                                                            part.Dispose();
                                                            throw new Exception("Empty Mesh");
                                                        }
                                                        return part;
																											};
							ToothPart loadedPart = null;
							// The same lambda serves all three modes: inline, on the thread pool,
							// or through the helper's callFuncAsync.
							if (!useAwait)
							{
								loadedPart = loadPartFunc();
							}
							else if (_asyncAwaitHelperBase == null)
							{
								loadedPart = await Task.Run(loadPartFunc);
							}
							else
							{
								loadedPart = await _asyncAwaitHelperBase.callFuncAsync(loadPartFunc);
							}

							// Usage is logged only after the part is built, so failed files are
							// not counted.
							SolverenAppInfo.StatisticsLogUsage("LoadPartByUser.File");
							SolverenAppInfo.StatisticsLogUsage("LoadPartByUser.FileExt_" + PritaTrajectImporter.GetMeshFileExtensionFromMeshPath(fileName));

							parts.Add(loadedPart);
							// Forces a redraw after each loaded file rather than once at the end.
							EnforceDrawNow();
						}
					}
					catch (MeshFileIOInvalidEncryptionExceptionDotNet eio_1)
					{
						// The encrypted-file message shows only the file name, without the
						// exception text the other handlers add.
						SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + Environment.NewLine + Environment.NewLine + fileName, title);
					}
					catch (MeshFileIOExceptionDotNet eio_2)
					{
						SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_2.Message + "]", title);
					}
					catch (System.IO.IOException eio_3)
					{
						SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_3.Message + "]", title);
					}
					catch (System.UnauthorizedAccessException eio_4)
					{
						SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_4.Message + "]", title);
					}
					catch (System.OutOfMemoryException eio_5)
					{
						SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_5.Message + "]", title);
					}
					catch (System.Exception ex)
					{
						// The second argument is true only for exceptions that are neither
						// SystemException nor SE_ExceptionDotNet, e.g. the plain "Empty Mesh"
						// exception gives true and an ArgumentException gives false.
						ErrorReporting.HandleException(ex, !(ex is System.SystemException) && !(ex is SE_ExceptionDotNet));

						SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);

					}
				}

				var multiPartCase = false;

				// Nothing loaded successfully, so there is nothing to merge or return.
				if (parts.Count == 0) return null;

				// if its single model, we don't need to merge, not even optimize
				if (parts.Count == 1)
				{
					// A single loaded part is used as it is, and its own FileName becomes the
					// returned name and the hash source.
					toothPart = parts[0] as ToothPart;
					filenameWithComponents = toothPart.FileName;

					if (toothPart != null && Config.ApplicationSettings.LoadToothPartSaveHash)
					{
						toothPart.SetMeshData_HashSHAFromFile_LoadToothPartFileHash(filenameWithComponents);
					}
					SolverenAppInfo.StatisticsLogUsage("LoadPartByUser.LoadedSingle");
				}
				else
				{
					// Several parts are combined into a fresh ToothPart of the same type, which
					// runs in the same mode as the per-file loads.
					ToothPart merged = new ToothPart(type, this);

					Action doMergeAction = () =>
																	{
																		merged.SetMeshByMerging(parts, true);
																		};
					if (!useAwait)
					{
						doMergeAction();
					}
					else if (_asyncAwaitHelperBase == null)
					{
						await Task.Run(doMergeAction);
					}
					else
					{
						await _asyncAwaitHelperBase.callFuncAsync(doMergeAction);
					}

					if (parts.Count > 1)
					{
						// The name is built from the first file, e.g. C:\scans\a.stl and
						// C:\scans\b.stl give C:\scans\MultipleFilesLoaded_ followed by the type
						// name and .stl.
						merged.FileName = Path.GetDirectoryName(fileNames[0]) + @"\MultipleFilesLoaded_" + type.ToString() + Path.GetExtension(fileNames[0]);
						multiPartCase = true;
						SolverenAppInfo.StatisticsLogUsage("LoadPartByUser.LoadedMultiple");
					}
					else
					{
						SolverenAppInfo.StatisticsLogUsage("LoadPartByUser.LoadedSingle");
					}

					// The source parts are disposed once merged; only the merged part leaves this
					// method.
					foreach (var part in parts)
					{
						((ToothPart)part).Dispose();
					}

					merged.IsAddedToViewer = true;
					toothPart = merged;

					if (Config.ApplicationSettings.LoadToothPartSaveHash)
					{
						// A merged result from several files gets null instead of a file path for
						// its hash.
						toothPart.SetMeshData_HashSHAFromFile_LoadToothPartFileHash(multiPartCase ? null : fileNames[0]);
					}
				}

				if (toothPart == null) return null;

				if (toothPart.VertexCount == 0) // e.g. if file is empty
				{
					// Disposed here so the empty result is not handed back; the using block still
					// releases the lock on this return.
					toothPart.Dispose();
					return null;
				}

				// Each returned part is stamped with an identity matrix and the dialog flag,
				// whether it came from one file or a merge.
				toothPart.SetMeshData_Matrix4("LoadToothPartMatrix", Matrix4.Identity);
				toothPart.SetMeshData_Int("LoadToothPartByDialog", 1);
				SolverenAppInfo.StatisticsLogUsage("LoadPartByUser.PartType_" + type.ToString());

				// For a merge this is the synthetic MultipleFilesLoaded_ name, not a real file.
				filenameWithComponents = toothPart.FileName;

			}
			// Reached after the lock is released; the tuple pairs the part with the name taken
			// from it above.
			if (toothPart == null) return null;
			return new Tuple<ToothPart, string>(toothPart, filenameWithComponents);
		}

		/// <summary>
		/// Same as LoadToothPartByDialog® but allows multiple FilePaths
		/// </summary>
		/// <param name="title"></param>
		/// <param name="type"></param>
		/// <param name="defaultSelectionShowsTriangulatedFiles"></param>
		/// <param name="projectDir"></param>
		/// <returns></returns>
		public List<ToothPart> LoadToothPartsByDialog(string title, ToothPartType type, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null)
		{
			// Passing false as useAwait makes the async path call LoadToothPartsByFileNames
			// directly, so the whole chain completes without awaits.
			return LoadToothPartsByDialogAsync(title, type, defaultSelectionShowsTriangulatedFiles, projectDir, false).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		public async Task<List<ToothPart>> LoadToothPartsByDialogAsync(string title, ToothPartType type, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
		{
			// Final mesh files are always preselected here, regardless of implant planning mode.
			var fileNames = GetMeshFilenamesFromDialog(title, true, defaultSelectionShowsTriangulatedFiles, projectDir, null, false);

			// Returns null for no selection, whereas LoadToothPartsByFileNamesAsync itself returns
			// an empty list for null input.
			if (fileNames == null || fileNames.Length == 0) return null;

			if (!useAwait)
			{
				return LoadToothPartsByFileNames(title, type, fileNames);
			}
			else
			{
				return await LoadToothPartsByFileNamesAsync(title, type, fileNames, true, _asyncAwaitHelperBase);
			}
		}

		/// <summary>
		/// Same as LoadToothPartByFileName® but allows multiple FilePaths
		/// </summary>
		/// <param name="title"></param>
		/// <param name="type"></param>
		/// <param name="fileNames"></param>
		/// <returns></returns>
		public List<ToothPart> LoadToothPartsByFileNames(string title, ToothPartType type, string[] fileNames)
		{
			return LoadToothPartsByFileNamesAsync(title, type, fileNames, false).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Each file becomes its own ToothPart with no merging; the list is empty when fileNames is
		/// null or every file fails.
		/// </summary>
		public async Task<List<ToothPart>> LoadToothPartsByFileNamesAsync(string title, ToothPartType type, string[] fileNames, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
		{
			List<ToothPart> returnParts = new List<ToothPart>();

			if (fileNames == null)
			{
				return returnParts;
			}

			var parts = new List<ViewerObject>();

			foreach (var fileName in fileNames)
			{
				// Declared outside the try so the UserBreakException handler can remove a part
				// built before the break.
				ToothPart loadedPart = null;

				try
				{
					using (new HourGlassHolder())
					{
						if (fileNames.Length > 1 && CustomerID != 0)
						{
							if (fileName.ToLowerInvariant().EndsWith(".sdfa") || fileName.ToLowerInvariant().EndsWith(".drmsdfa") || fileName.ToLowerInvariant().EndsWith(".csdfa"))
							{
								throw new Exception("This file type must be loaded separately");
							}
						}


						Action loadFromFileAction = () =>
						{
							loadedPart = new ToothPart(type, this, fileName);
							// The display name drops folder and extension, e.g. C:\scans\lower.stl
							// shows as lower.
							loadedPart.NameOverrideForDisplay = Path.GetFileNameWithoutExtension(fileName);
							if (loadedPart.VertexCount == 0)
							{
								loadedPart.Dispose();
								throw new Exception("Empty Mesh");
							}
                                                        // loadToothPartSaveHash will be done later for all shells at once.
                                                        // before that, we have to set info in MeshData in each shell individually.
						};

						if (!useAwait) // for multiple SHPTs & Multi-Selection: consistent with partloading-behaviour
						{
							loadFromFileAction();
						}
						else if (_asyncAwaitHelperBase == null)
						{
							await Task.Run(loadFromFileAction);
						}
						else
						{
							await _asyncAwaitHelperBase.callFuncAsync(loadFromFileAction);
						}
						// loadedPart is assigned inside the lambda, so it is read only after the
						// chosen mode has run the action to completion.
						parts.Add(loadedPart);
						EnforceDrawNow();
					}
				}
				catch (MeshFileIOInvalidEncryptionExceptionDotNet eio_1)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + Environment.NewLine + Environment.NewLine + fileName, title);
				}
				catch (MeshFileIOExceptionDotNet eio_2)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_2.Message + "]", title);
				}
				catch (System.IO.IOException eio_3)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_3.Message + "]", title);
				}
				catch (System.UnauthorizedAccessException eio_4)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_4.Message + "]", title);
				}
				catch (System.OutOfMemoryException eio_5)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_5.Message + "]", title);
				}
				catch (UserBreakException e5)
				{
					// On a user break, every part loaded so far that is not yet disposed, plus the
					// current one, is removed with RemoveObject before the exception is rethrown
					// to the caller.
					parts.ForEach(v =>
					{
						if (v.IsDisposedViewerObject) return;
						this.RemoveObject(v, true);
					});
					if (loadedPart != null && !loadedPart.IsDisposedViewerObject) this.RemoveObject(loadedPart, true);

					throw;
				}
				catch (System.Exception ex)
				{
					ErrorReporting.HandleException(ex, !(ex is System.SystemException) && !(ex is SE_ExceptionDotNet));

					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);

				}
			}

			// Returns the empty list when every file failed.
			if (parts.Count == 0) return returnParts;


			if (parts.Count == 1)
			{
				var toothPart = parts[0] as ToothPart;
				returnParts.Add(toothPart);
			}
			else
			{
				// With several parts, only those with vertices go into the result list.
				foreach (ToothPart part in parts)
				{
					if (part.VertexCount != 0)
						returnParts.Add(part);
				}
			}

			// this loop needs to be after parts.Count>1 , because we set infos in MeshData on individual shells there!
			foreach (ToothPart returnPart in parts)
			{
				// Here the matrix and dialog flag are set only when LoadToothPartSaveHash is on,
				// and the loop walks parts rather than returnParts.
				if (Config.ApplicationSettings.LoadToothPartSaveHash)
				{
					returnPart.SetMeshData_HashSHAFromFile_LoadToothPartFileHash(returnPart.FileName);
					// Save info for restage shp-position
					returnPart.SetMeshData_Matrix4("LoadToothPartMatrix", Matrix4.Identity);
					returnPart.SetMeshData_Int("LoadToothPartByDialog", 1);
				}
			}

			return returnParts;
		}


		/// <summary>
		/// Loads a tooth part from the given file, or by dialog if no file name is given.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="type"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public ToothPart LoadToothPartByDialogOrFileName(string title, ToothPartType type, string fileName, string projectDir = null)
		{
			// Passes useAwait false, so a null fileName runs the synchronous dialog load and a
			// given fileName loads inline.
			return LoadToothPartByDialogOrFileNameAsync(title, type, fileName, projectDir, false).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		/// <summary>
		/// A null fileName means a dialog choice; any other value is loaded directly, and null is
		/// returned after a reported load failure.
		/// </summary>
		public async Task<ToothPart> LoadToothPartByDialogOrFileNameAsync(string title, ToothPartType type, string fileName, string projectDir = null, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
		{
			string loadFileName = "";
			if (fileName == null)
			{
				if (useAwait)
				{
					var tuple = await LoadToothPartByDialogAsync(title, type, true, projectDir, true, _asyncAwaitHelperBase);
					if (tuple == null) return null;
					return tuple.Item1;
				}
				else
				{
					// The chosen file name from the dialog is discarded; only the part is
					// returned.
					return LoadToothPartByDialog(title, type, out loadFileName, true, projectDir);
				}
			}
			else
			{

				try
				{
					using ((new HourGlassHolder()))
					{
						// Stamping and hashing run inside the lambda, so in awaited mode they run
						// in the same task as the file load.
						Func<ToothPart> func = () =>
																									{
																										var tp = new ToothPart(type, this, fileName);
																										tp.SetMeshData_Matrix4("LoadToothPartMatrix", Matrix4.Identity);
																										tp.SetMeshData_Int("LoadToothPartByDialog", 1);
																										// save hash for data diff
																										if (Config.ApplicationSettings.LoadToothPartSaveHash)
																											tp.SetMeshData_HashSHAFromFile_LoadToothPartFileHash(fileName);
																										return tp;
																									};
						if (!useAwait)
						{
							// Returning from inside the using block disposes the hourglass only
							// after the part is built, or after the awaited task completes.
							return func();
						}
						else if (_asyncAwaitHelperBase == null)
						{
							return await Task.Run(func);
						}
						else
						{
							return await _asyncAwaitHelperBase.callFuncAsync(func);
						}
					}
				}
				catch (MeshFileIOInvalidEncryptionExceptionDotNet eio_1)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + Environment.NewLine + Environment.NewLine + fileName, title);
				}
				catch (MeshFileIOExceptionDotNet eio_2)
				{
					// This handler puts the details on separate lines instead of the bracketed
					// form the other handlers use.
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + "\n\nError details: " + eio_2.Message, title);
				}
				catch (System.IO.IOException eio_3)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_3.Message + "]", title);
				}
				catch (System.UnauthorizedAccessException eio_4)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_4.Message + "]", title);
				}
				catch (System.OutOfMemoryException eio_5)
				{
					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + eio_5.Message + "]", title);
				}
				catch (System.Exception ex)
				{
					ErrorReporting.HandleException(ex, !(ex is System.SystemException) && !(ex is SE_ExceptionDotNet));

					SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);

				}
			}

			// Reached only after one of the handlers above has caught and reported a load failure.
			return null;
		}
	}
}
