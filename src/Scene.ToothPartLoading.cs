/*
 * Loads tooth-part meshes into the scene, either from files picked in a dialog or from given
 * paths. The single-part dialog loader reads the picked files and, when more than one loads,
 * merges them into one new part and disposes the sources. The multi-part loaders instead return
 * each loaded part on its own. Each loader runs the mesh reading in one of three ways: inline on
 * the caller's thread, on the thread pool, or through a supplied helper. The synchronous methods
 * call their async twins with useAwait false, so no await is reached and the task is already
 * finished when its result is read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using DentalConfig;
using DentalBaseDotNet;
using static DentalBaseDotNet.Viewer;

namespace EvreNor {
    public partial class Scene : Viewer, IScene, IPartialViewerNativeSupplements
    {

        #region Loading of ToothParts

        /// <summary>
        /// Returns the loaded part with its file name, or null when the dialog is cancelled,
        /// nothing loads, or the result has no vertices. For Image2D it first offers an image
        /// dialog; if that yields no image, it falls through to the mesh dialog with the same type.
        /// When several files are merged, the returned name is the synthetic FileName set below and
        /// does not point to a file on disk.
        /// </summary>
        public async Task<Tuple<ToothPart, string>> LoadToothPartByDialogAsync(string title, ToothPartType type, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
        {
            ToothPart result = null;
            string fileName = "";
            // The lock is held across the whole dialog and load, awaits included, and the using
            // block releases it on every early return as well.
            using (this.GetAnimateDisabledLock())
            {
                fileName = "";
                if (type == ToothPartType.Image2D)
                {
                    Image2DPart image2dPart = LoadImage2DByDialog(title, type, out fileName);
                    if (image2dPart != null)
                    {
                        return new Tuple<ToothPart, string>(image2dPart, fileName);
                    }
                }

                // Docu files are offered in the dialog only outside implant planning mode, while
                // LoadToothPartsByDialogAsync always offers them.
                bool includeDocuFiles = (!Config.ApplicationSettings.ImplantPlanningMode);

                // A null result means the dialog was cancelled, and the method then returns null
                // without loading anything.
                string[] fileNames = base.GetMeshFilenamesFromDialog(title, includeDocuFiles, defaultSelectionShowsTriangulatedFiles, projectDir);
                if (fileNames == null)
                    return null;

                // LOADING

                List<ViewerObject> parts = new List<ViewerObject>();

                // Each iteration has its own fileName_single, so the lambda below reads the right
                // file even when it runs later on another thread.
                foreach (string fileName_single in fileNames)
                {
                    try
                    {
                        // A selection containing a file ending in "mellavik.zip" ends the whole call
                        // with null and shows no message, even when other files were selected.
                        if ((fileName_single?.ToLowerInvariant()?.EndsWith("mellavik.zip")) == true)
                        {
                            return null;
                        }

                        // The hourglass stays up across the await for this file and is dropped
                        // before the next file starts or when an exception leaves the block.
                        using (new HourGlassHolder())
                        {

                            // With a non-zero CustomerID, these three extensions are refused
                            // inside a multi-file selection, while a single selected file of these
                            // types passes. The plain Exception thrown here lands in the last
                            // catch, which reports it and names the file, and the loop goes on
                            // with the next file.
                            if (fileNames.Length > 1 && CustomerID != 0)
                            {
                                if (fileName_single.ToLowerInvariant().EndsWith(".sdfa")
                                || fileName_single.ToLowerInvariant().EndsWith(".drmsdfa")
                                || fileName_single.ToLowerInvariant().EndsWith(".csdfa"))
                                {
                                    throw new Exception("This file type must be loaded separately");
                                }
                            }

                            // A mesh without vertices is disposed here and turned into an
                            // exception, so it never reaches parts.
                            Func<ToothPart> funcX = () =>
                            {
                                ToothPart newToothPart = new ToothPart(type, this, fileName_single);
                                if (newToothPart.VertexCount == 0)
                                {
                                    newToothPart.Dispose();
                                    throw new Exception("Empty Mesh");
                                }

                                return newToothPart;
                            };

                            ToothPart newToothPart_result = null;

                            // There are three ways to run the load: inline on the caller's thread
                            // (the path the synchronous wrappers take), on the thread pool, or
                            // through the given helper.
                            if (!useAwait)
                            {
                                newToothPart_result = funcX();
                            }
                            else if (_asyncAwaitHelperBase == null)
                            {
                                newToothPart_result = await Task.Run(funcX);
                            }
                            else
                            {
                                newToothPart_result = await _asyncAwaitHelperBase.callFuncAsync(funcX);
                            }

                            parts.Add(newToothPart_result);

                            // Redraws after each file, so loaded parts show before the remaining
                            // files finish.
                            EnforceDrawNow();
                        }
                    }
                    catch (MeshFileIOInvalidEncryptionExceptionDotNet)
                    {
                        // Every handler only shows a message, so a failed file is skipped and the
                        // other picked files still load.
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + System.Environment.NewLine + System.Environment.NewLine + fileName_single, title);
                    }
                    catch (MeshFileIOExceptionDotNet ex)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName_single + " [Error-Details: " + ex.Message + "]", title);
                    }
                    catch (System.IO.IOException ex)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName_single + " [Error-Details: " + ex.Message + "]", title);
                    }
                    catch (System.UnauthorizedAccessException ex)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName_single + " [Error-Details: " + ex.Message + "]", title);
                    }
                    catch (System.OutOfMemoryException ex)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName_single + " [Error-Details: " + ex.Message + "]", title);
                    }
                    catch (Exception ex)
                    {
                        // The second argument is true only for exceptions that are neither
                        // SystemException nor SE_ExceptionDotNet. The "Empty Mesh" and "must be
                        // loaded separately" exceptions are plain Exception, so they are reported
                        // with true.
                        ErrorReporting.HandleException(ex, !((ex) is SystemException || (ex) is SE_ExceptionDotNet));

                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName_single + " [Error-Details: " + ex.Message + "]", title);
                    }
                }

                // Set only when several parts were merged; it makes the hash call below pass null
                // instead of a real path.
                bool multiPartCase = false;
                if (parts.Count == 0)
                {
                    return null;
                }
                else if (parts.Count == 1)
                {
                    //single case
                    result = parts[0] as ToothPart;
                    // In the single case the hash is taken from the file the part was loaded from.
                    fileName = result.FileName;
                    if (result != null && Config.ApplicationSettings.LoadToothPartSaveHash)
                    {
                        result.SetMeshData_HashSHAFromFile(fileName, "LoadToothPartFileHash"
                                , Config.ApplicationSettings.LoadToothPartSaveHashFormatSHA256);
                    }
                }
                else
                {
                    //multi case - merge multiple meshes
                    ToothPart merged = new ToothPart(type, this);

                    // Merging is dispatched the same three ways as loading, so a long merge can
                    // leave the caller's thread free.
                    Action action = () =>
                    {
                        merged.SetMeshByMerging(parts, true);
                        return;
                    };

                    if (!useAwait)
                    {
                        action();
                    }
                    else if (_asyncAwaitHelperBase == null)
                    {
                        await Task.Run(action);
                    }
                    else
                    {
                        await _asyncAwaitHelperBase.callFuncAsync(action);
                    }

                    if (parts.Count > 1)
                    {
                        // For example, with fileNames[0] = D:\scans\jaw.stl the merged part is
                        // named D:\scans\MultipleFilesLoaded_<type name>.stl. Directory and
                        // extension come from the first picked name, even if that file failed to
                        // load.
                        merged.FileName = System.IO.Path.GetDirectoryName(fileNames[0]) + @"\" + "MultipleFilesLoaded_" + type.ToString() + System.IO.Path.GetExtension(fileNames[0]);
                        multiPartCase = true;
                    }

                    // The source parts are disposed once merged, and only merged is handed back to
                    // the caller.
                    foreach (ViewerObject vo in parts)
                    {
                        ((ToothPart)vo).Dispose();
                    }

                    merged.IsAddedToViewer = true;
                    result = merged;

                    if (Config.ApplicationSettings.LoadToothPartSaveHash)
                    {
                        // Several files went into this part, so null is passed rather than any one
                        // source path.
                        result.SetMeshData_HashSHAFromFile((multiPartCase) ? null : fileNames[0], "LoadToothPartFileHash"
                                , Config.ApplicationSettings.LoadToothPartSaveHashFormatSHA256);
                    }
                }

                if (result == null)
                {
                    return null;
                }

                // This catches a merge that produced no vertices; single parts were already
                // checked while loading.
                if (result.VertexCount == 0)
                {
                    result.Dispose();
                    return null;
                }

                // Tags the part as loaded by dialog, with an identity load matrix.
                result.SetMeshData_Matrix4("LoadToothPartMatrix", Matrix4.Identity);
                result.SetMeshData_Int("LoadToothPartByDialog", 1);

                // Read again because a merged part carries the synthetic name set above.
                fileName = result.FileName;
            }

            if (result == null)
            {
                return null;
            }

            return new Tuple<ToothPart, string>(result, fileName);
        }



        /// <summary>
        /// Blocks until done. With useAwait false no await is reached, so the task is already
        /// complete when GetResult reads it.
        /// </summary>
        public List<ToothPart> LoadToothPartsByDialog(string title, ToothPartType type, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null)
        {

            return LoadToothPartsByDialogAsync(title, type, defaultSelectionShowsTriangulatedFiles, projectDir, false).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Unlike the single-part dialog loader, picked files are not merged; each loaded part is
        /// returned on its own. Returns null when the dialog is cancelled or nothing is picked, but
        /// an empty list when files were picked and none loaded.
        /// </summary>
        public async Task<List<ToothPart>> LoadToothPartsByDialogAsync(string title, ToothPartType type, bool defaultSelectionShowsTriangulatedFiles = true, string projectDir = null, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
        {

            List<ToothPart> result = new List<ToothPart>();

            string[] fileNames = base.GetMeshFilenamesFromDialog(title, true, defaultSelectionShowsTriangulatedFiles, projectDir);

            if (fileNames == null || fileNames.Length == 0) return null;


            // The synchronous path goes through LoadToothPartsByFileNames, so nothing is awaited
            // when useAwait is false.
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
        /// The async method runs to completion on this thread because useAwait is false, so
        /// GetResult does not wait on another thread.
        /// </summary>
        public List<ToothPart> LoadToothPartsByFileNames(string title, ToothPartType type, string[] fileNames)
        {
            return LoadToothPartsByFileNamesAsync(title, type, fileNames, false).
                ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Never returns null: a null array or a selection with no loadable file gives an empty
        /// list. Each part gets a display name taken from its file, and failures are reported per
        /// file as in the single-part loader.
        /// </summary>
        public async Task<List<ToothPart>> LoadToothPartsByFileNamesAsync(string title, ToothPartType type
            , string[] fileNames, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
        {
            List<ToothPart> result = new List<ToothPart>();

            if (fileNames == null)
                return result;

            // LOADING

            List<ViewerObject> parts = new List<ViewerObject>();

            foreach (string fileName in fileNames)
            {
                try
                {
                    using (new HourGlassHolder())
                    {

                        // The same rule as in the single-part loader applies: with a non-zero
                        // CustomerID these extensions are refused only when more than one file is
                        // given.
                        if (fileNames.Length > 1 && CustomerID != 0)
                        {
                            if (fileName.ToLowerInvariant().EndsWith(".sdfa")
                            || fileName.ToLowerInvariant().EndsWith(".drmsdfa")
                            || fileName.ToLowerInvariant().EndsWith(".csdfa"))
                            {
                                throw new Exception("This file type must be loaded separately");
                            }
                        }

                        Func<ToothPart> funcX = () =>
                        {
                            ToothPart newToothPart = new ToothPart(type, this, fileName);
                            string nameOfPart = System.IO.Path.GetFileNameWithoutExtension(fileName);
                            newToothPart.NameOverrideForDisplay = nameOfPart;
                            if (newToothPart.VertexCount == 0)
                            {
                                newToothPart.Dispose();
                                throw new Exception("Empty Mesh");
                            }
                            return newToothPart;
                        };

                        ToothPart newToothPart_result = null;

                        if (!useAwait)
                        {
                            newToothPart_result = funcX();
                        }
                        else if (_asyncAwaitHelperBase == null)
                        {
                            newToothPart_result = await Task.Run(funcX);
                        }
                        else
                        {
                            newToothPart_result = await _asyncAwaitHelperBase.callFuncAsync(funcX);
                        }

                        // Parts keep the order of fileNames, with failed files left out.
                        parts.Add(newToothPart_result);
                        
                        EnforceDrawNow();
                    }
                }
                catch (MeshFileIOInvalidEncryptionExceptionDotNet)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + System.Environment.NewLine + System.Environment.NewLine + fileName, title);
                }
                catch (MeshFileIOExceptionDotNet ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                catch (System.IO.IOException ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                catch (System.OutOfMemoryException ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, !((ex) is SystemException || (ex) is SE_ExceptionDotNet));

                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
            }

            // With no part loaded, the empty list from the start is returned.
            if (parts.Count == 0)
            {
                return result;
            }
            else if (parts.Count == 1)
            {
                //single case
                result.Add((ToothPart)parts[0]);

            }
            else
            {
                //multi case - keep non-empty meshes

                foreach (ToothPart vo in parts)
                {
                    // Only parts with vertices are kept here; loading already rejected empty
                    // meshes in funcX.
                    if (vo.VertexCount != 0)
                        result.Add(vo);
                }

            }
            // Runs over every loaded part, not only those added to result. The hash and both load
            // tags are written only while LoadToothPartSaveHash is on, so with it off these parts
            // carry no load tags, whereas the single-part loaders set the tags regardless of that
            // setting.
            foreach (ToothPart vo in parts)
            {
                if (Config.ApplicationSettings.LoadToothPartSaveHash)
                {
                    vo.SetMeshData_HashSHAFromFile(vo.FileName, "LoadToothPartFileHash"
                                        , Config.ApplicationSettings.LoadToothPartSaveHashFormatSHA256);
                    vo.SetMeshData_Matrix4("LoadToothPartMatrix", Matrix4.Identity);
                    vo.SetMeshData_Int("LoadToothPartByDialog", 1);
                }
            }
            return result;
        }

        /// <summary>
        /// Blocks until done. With useAwait false, the async method below runs on this thread.
        /// </summary>
        public ToothPart LoadToothPartByDialogOrFileName(string title, ToothPartType type, string fileName, string projectDir = null)
        {
            return LoadToothPartByDialogOrFileNameAsync(title, type, fileName, projectDir, false).
                ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// With a null fileName the user picks a file by dialog; otherwise the given file is loaded
        /// directly. Returns null on cancel or, after showing a message, on a failed load. This
        /// path has no vertex-count check, so a file with an empty mesh is returned as loaded.
        /// </summary>
        public async Task<ToothPart> LoadToothPartByDialogOrFileNameAsync(string title, ToothPartType type
            , string fileName, string projectDir = null, bool useAwait = true, AsyncAwaitHelperBase _asyncAwaitHelperBase = null)
        {


            // Receives the file name from the synchronous dialog call and is not read afterwards.
            string fileName_As_in = "";
            if (fileName == null)
            {

                if (useAwait)
                {
                    var loadToothPartByDialogTuple = await LoadToothPartByDialogAsync(title, type, true, projectDir, true, _asyncAwaitHelperBase);
                    if (loadToothPartByDialogTuple == null)
                    {
                        return null;
                    }
                    else
                    {
                        return loadToothPartByDialogTuple.Item1;
                    }
                }
                else
                {
                    // Only the part is returned; the file name that comes back through the out
                    // argument is dropped.
                    return LoadToothPartByDialog(title, type, out fileName_As_in, true, projectDir);
                }
            }
            else
            {
                try
                {
                    using (new HourGlassHolder())
                    {
                        // The load tags and the hash are set inside the lambda, so a part is fully
                        // tagged by the time it is returned, whichever of the three ways runs it.
                        Func<ToothPart> funcX = () =>
                        {
                            ToothPart newToothPart = new ToothPart(type, this, fileName);
                            newToothPart.SetMeshData_Matrix4("LoadToothPartMatrix", Matrix4.Identity);
                            newToothPart.SetMeshData_Int("LoadToothPartByDialog", 1);
                            if (Config.ApplicationSettings.LoadToothPartSaveHash)
                            {
                                newToothPart.SetMeshData_HashSHAFromFile(fileName, "LoadToothPartFileHash"
                                    , Config.ApplicationSettings.LoadToothPartSaveHashFormatSHA256);
                            }

                            return newToothPart;
                        };

                        if (!useAwait)
                        {
                            return funcX();
                        }
                        else if (_asyncAwaitHelperBase == null)
                        {
                            return await Task.Run(funcX);
                        }
                        else
                        {
                            return await _asyncAwaitHelperBase.callFuncAsync(funcX);
                        }
                    }
                }
                catch (MeshFileIOInvalidEncryptionExceptionDotNet)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingEncryptedFile"] + System.Environment.NewLine + System.Environment.NewLine + fileName, title);
                }
                catch (MeshFileIOExceptionDotNet ex)
                {
                    // This message puts the details after two newlines, unlike the bracketed form
                    // used by the other handlers.
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + "\n\nError details: " + ex.Message, title);
                }
                catch (System.IO.IOException ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                catch (System.OutOfMemoryException ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, !((ex) is SystemException || (ex) is SE_ExceptionDotNet));

                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorLoadingFile"] + ":" + fileName + " [Error-Details: " + ex.Message + "]", title);
                }
                // Reached only after one of the handlers above has shown its message.
                return null;
            }
        }

        #endregion Loading of ToothParts

    }
}
