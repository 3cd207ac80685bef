/*
 * Guesses which scanner software produced a scan from three sources: the header comments stored in
 * a mesh's metadata, a scan import device or order id, and marker files in a project folder. Mesh
 * comments are collected into a string array and handed to ScannerFromMeshFileDeterminator, whose
 * answer is then cleaned up and normalized. Each guess gives a scanner name or null when nothing
 * matches, and the metadata and folder paths catch exceptions instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;

using DentalConfig;
using DentalBaseDotNet;
using BravaNia;

namespace EvreNor.Utils
{
    public static class MeshFileGuessScanSoftwareManufacturer
    {
        /// <summary>
        /// Keys are matched as case-insensitive substrings of the device or order id, not as whole
        /// values.
        /// </summary>
        public static readonly Dictionary<string, string> ProjectImportDeviceToScannerName = new Dictionary<string, string>
        {
            { "ScanImport01",              "briviNor"        },
            { "ScanImport02",                   "3M"      },
            { "ScanImport03",              "3Shape"       },
            { "ScanImport04",              "E4D"          },
            { "ScanImport06",              "DSCore"       },
        };

        /// <summary>
        /// Treats null, blank and the two placeholder texts as no name.
        /// </summary>
        public static bool StringIsEmptyOrInvalidScannerName(string scannerName)
        {
           if(string.IsNullOrWhiteSpace(scannerName) || scannerName == "Unknown" || scannerName == "NoVendorInfo")
                return true;

            return false;
        }

        /// <summary>
        /// Returns null for a null or disposed object, otherwise an array that may be empty: the
        /// loaded header first, then the numbered comment lines, then a format marker added for
        /// .dcm files.
        /// </summary>
        public static string[] GetMeshHeaderCommentsFromMeshMetaData(ViewerObject vobj)
        {
            if(vobj == null || vobj.IsDisposedViewerObject) return null;

            var comments = new List<string>();

            var categoryHeader = vobj.GetMeshData_String("STLLoadedHeader");
            if (!string.IsNullOrWhiteSpace(categoryHeader))
                comments.Add(categoryHeader);

            var commentLines = vobj.GetMeshData_Int("FILE_COMMENT_LINES");
            if(commentLines is not null && commentLines.Value > 0)
            {
                // Reads keys FILE_COMMENT_LINE_0 up to one below the stored count; blank entries
                // are skipped.
                for(int i=0; i < commentLines.Value; i++)
                {
                    string keyI = $"FILE_COMMENT_LINE_{i}";
                    string commentI = vobj.GetMeshData_String(keyI);
                    if(!string.IsNullOrWhiteSpace(commentI))
                    {
                        // Strips whitespace, then any run of ';', '#', ',' and spaces at both
                        // ends, so "# Foo ;" becomes "Foo"; lines naming a texture file are
                        // dropped.
                        commentI = commentI.Trim().Trim(';', '#', ',',' ');
                        if (!commentI.StartsWith("TextureFile", StringComparison.InvariantCultureIgnoreCase))
                            comments.Add(commentI);
                    }
                }
            }

            // Adds the marker only once, so a header that already mentions it is not doubled; a
            // null FileName skips this step.
            if (vobj.FileName?.EndsWith(".dcm", StringComparison.InvariantCultureIgnoreCase) ?? false)
            {
                if (!comments.Any(h => h.Contains("DCMASCIIInterop")))
                    comments.Add("MeshFileFormat=DCMASCIIInterop");
            }
            return comments.ToArray();
        }

        public static string GuessScanSoftwareManufacturerFromMeshMetaData(ViewerObject vobj)
        {
            try
            {
                if(vobj == null || vobj.IsDisposedViewerObject) return null;

                var comments = GetMeshHeaderCommentsFromMeshMetaData(vobj);
                if (comments != null)
                   return GuessScanSoftwareManufacturerFromHeaderComments(comments);
            }
            catch(Exception ex)
            {
                // The exception is wrapped with the method name and reported, and the method then
                // returns null.
                ErrorReporting.HandleException(new Exception("GuessScanSoftwareManufacturerFromMeshMetaData",ex), true);
            }

            return null;
        }

        /// <summary>
        /// Returns the value of the first key found in the id; an empty or blank id gives null.
        /// </summary>
        public static string GuessScanSoftwareManufacturerFromScanImportDevice(string scanImportDeviceOrOrderId)
        {
            if(string.IsNullOrWhiteSpace(scanImportDeviceOrOrderId))
                return null;

            foreach(var importMapKeyValue in ProjectImportDeviceToScannerName)
            {
                if(scanImportDeviceOrOrderId.Contains(importMapKeyValue.Key,StringComparison.InvariantCultureIgnoreCase))
                    return importMapKeyValue.Value;
            }   

            return null;
        }

        public static string GuessScanSoftwareManufacturerFromHeaderComments(string[] headerComments,
            bool useFixedRules = true, bool useGenericRules = true)
        {
            if (headerComments == null || headerComments.Length == 0)
                return null;

            var determinator = new ScannerFromMeshFileDeterminator();
            var result = determinator.Identify(headerComments, useFixedRules, useGenericRules);
       
            // An empty or placeholder result falls back to the DCM marker, which maps to one fixed
            // name; with no marker the result is null.
            if(string.IsNullOrWhiteSpace(result.Name) || result == ScannerFromMeshFileDeterminator.Result.Unknown || result == ScannerFromMeshFileDeterminator.Result.NoVendorInfo)
            {
                // fallback: if one of the comments contains DCMASCIIInterop assume this being a 3Shape Mesh file
                if (headerComments.Any(h => h.Contains("DCMASCIIInterop")))
                    return "3Shape";

                return null;
            }

            var name = result.Name;
            // Both spellings of this name, in any letter case, map to one form, and the other
            // fixed name is given its usual casing; any other name passes through unchanged.
            if (string.Equals(name, "DSCore", StringComparison.InvariantCultureIgnoreCase) || string.Equals(name, "DS Core", StringComparison.InvariantCultureIgnoreCase))
                return "DSCore";

            if (string.Equals(name, "3Shape", StringComparison.InvariantCultureIgnoreCase))
                return "3Shape";

            return name;
        }


        /// <summary>
        /// Checks the top level of the folder only, in a fixed order where the first hit wins:
        /// .inProject files containing a key, then 3ds_output.json, then profile.json with a device
        /// entry or key, then panda.json, then any .iftscan file. A missing or blank folder, or any
        /// exception while reading, gives null.
        /// </summary>
        public static string GuessScanSoftwareManufacturerByProjectFolderMetaData(string projectFolder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(projectFolder) || !Directory.Exists(projectFolder))
                    return null;

                // Shining3D --> search for *.inProject and check if it contains key "SnDentalOrder"

                var snFiles = Directory.GetFiles(projectFolder, "*.inProject", SearchOption.TopDirectoryOnly);
                if (snFiles.Length > 0)
                {
                    foreach (var snFile in snFiles)
                    {
                        var snFileContent = File.ReadAllText(snFile);
                        if (!string.IsNullOrWhiteSpace(snFileContent))
                        {
                            if (snFileContent.Contains("SnDentalOrder"))
                                return "Shining3D";
                        }
                    }
                }

                // Runyes --> search for 3ds_output.json, or profile.json with Device":"3ds" or "Case3DsInfo"
                // Freqty --> search for iftscan or panda.json

                // 3ds_output.json === Runyes ===

                var file = Path.Join(projectFolder, "3ds_output.json");
                if (File.Exists(file))
                {
                    return "Runyes";
                }

                // profile.json === Runyes ===

                file = Path.Join(projectFolder, "profile.json");
                if (File.Exists(file))
                {
                    var fileContent = File.ReadAllText(file);
                    if (!string.IsNullOrWhiteSpace(fileContent))
                    {
                        if(fileContent.Contains("\"Device\": \"3ds\"") || fileContent.Contains("Case3DsInfo"))
                            return "Runyes";
                    }
                }

                // panda.json === Freqty ===

                file = Path.Join(projectFolder, "panda.json");
                if (File.Exists(file))
                {
                    return "Freqty";
                }

                // *.iftscan === Freqty ===

                var iftScanFiles = Directory.GetFiles(projectFolder, "*.iftscan", SearchOption.TopDirectoryOnly);
                if (iftScanFiles.Length > 0)
                    return "Freqty";
            }
            catch {  }

            return null;
        }
    }
}
