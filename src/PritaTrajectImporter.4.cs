/*
 * Static helpers for the trajectory import: one pulls a color tag out of a material name, one
 * finds the tooth part that the file reader loaded automatically, and one carries the reader's
 * mesh data over when one viewer object replaces another. The methods share no state with each
 * other. When the two objects' world matrices differ, the mesh-data copy multiplies each stored
 * matrix by a relative transform.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows;

namespace EvreNor
{
	public partial class PritaTrajectImporter
	{
        /// <summary>
        /// Null until some caller assigns a delegate.
        /// </summary>
        public static Func<Tooth, bool?> LoadToothModelAsPonticFunction = null;

        #region XML

        /// <summary>
        /// Nullable, so callers can tell an explicit false from an unset null.
        /// </summary>
        public static bool? DoLoadEncryptedXml=false;

        /// <summary>
        /// Looks for a "_Color_" suffix in the material name. If a non-empty color follows it, the color is returned and the suffix is removed from the material.
        /// </summary>
        public static bool TryParseColorFromMaterialAndStripFromMaterial(ref string Material, ref string out_color_if_exists)
        {
            if (string.IsNullOrWhiteSpace(Material))
            {
                return false;
            }
            // LastIndexOf means only the final tag counts, and 7 below is the length of "_Color_";
            // for example "Gold_Color_#FF0000" gives color "FF0000" and material "Gold".
            int colorIndex = Material.LastIndexOf("_Color_");
            if (colorIndex >= 0)
            {
                string color = Material.Substring(colorIndex + 7).Trim(new char[] { ' ', '_', '#', '\n', '\r', '-' });
                // A tag with nothing but trim characters after it, such as "Gold_Color_#", leaves
                // the material unchanged.
                if (!string.IsNullOrWhiteSpace(color))
                {
                    out_color_if_exists = color;
                    Material = Material.Substring(0, colorIndex);
                    return true;
                }
            }
            return false;
        }

        public static ToothPart GetToothModelOrPonticModelThatWasLoadedAutomaticallyByPritaTrajectFileReader(Tooth t)
        {
            if (t == null)
            {
                return null;
            }
            // Returns the first qualifying part in enumeration order; a missing flag reads as 0,
            // so unflagged or empty meshes are skipped.
            foreach (ToothPart tp in t.GetPartsOfTypes(ToothPartTypeCollection.PartsCreatedFromLibraryModelWithoutReducedLibraryModelFirst))
            {
                if (tp != null)
                {
                    if (tp.GetMeshData_Int("ToothModelLoadedByPritaTrajectFileReader").GetValueOrDefault(0) > 0 && tp.TriangleCount > 0)
                    {
                        return tp;
                    }
                }
            }
            return null;
        }

        public static void SetMeshDataFromMeshToNewMeshThatIsRelevantForPritaTrajectAndCoordinateSystemsAssociations(ViewerObject oldObject, ViewerObject newObject)
        {
            if(oldObject==null || newObject==null || oldObject==newObject)
            {
                // Copying an object onto itself is skipped.
                return;
            }
            newObject.SetMeshData_Int("LoadToothPartByPritaTrajectFileReader", oldObject.GetMeshData_Int("LoadToothPartByPritaTrajectFileReader"));
            // Identity when both world matrices match within single precision, so the stored
            // matrices are copied unchanged.
            Matrix4 relative = Matrix4.Identity;
            Matrix4 oldMatrix=oldObject.MatrixToWorld;
            if (!oldMatrix.isAlmostEqual_SinglePrecision(newObject.MatrixToWorld))
            {
                Trace.Assert(BuildInfo.BuildNumberDay==0,"Warning: This code branch has not been tested well and should be debugged at least once if it happens, and then remove the code path. It is still much better to supply only objects with same MatrixToWorld for now");
                relative = oldObject.MatrixToWorld * newObject.MatrixFromWorld;
            }
            Matrix4? dprM = oldObject.GetMeshData_Matrix4("PritaTrajectFileReaderIdentityMatrix");
            if (dprM != null)
            {
                dprM = dprM.Value * relative;
            }
            // A missing matrix is still written as null, which clears any value the new object
            // already had.
            newObject.SetMeshData_Matrix4("PritaTrajectFileReaderIdentityMatrix", dprM);
            Matrix4? ltpM = oldObject.GetMeshData_Matrix4("LoadToothPartMatrix");
            if (ltpM != null)
            {
                ltpM = ltpM.Value * relative;
            }
            newObject.SetMeshData_Matrix4("LoadToothPartMatrix", ltpM);
        }
        #endregion        
    }
}
