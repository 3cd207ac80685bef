/*
 * Saves a jaw as an XML parts list. Parts with no mesh file name, or a name ending in "eoff",
 * first get their transformation applied and are written as STL beside the target file. Every part
 * is then listed with its path relative to the target, its occlusal axis and its type.
 */
using DentalBaseDotNet;
using System;
using System.IO;
using System.Xml.Serialization;

namespace EvreNor
{
    public class DentalObjectsFileIO
    {
        public static bool SaveToDentalObjectsFile(Jaw j, string filename)
        {
            ProjectFileXML.DentalObjects d = new ProjectFileXML.DentalObjects();
            foreach (ToothPart tp in j.AllParts)
            {
                string fn = tp.FileName;
                if (string.IsNullOrEmpty(fn) || fn.ToLowerInvariant().EndsWith("eoff"))
                {
                    string pn  = "";
                    foreach (Tooth t in tp.Teeth)
                        pn += "-" + t.ToothNumber.ToString();
                    // Teeth 11 and 12 with target C:\p\case.xml give C:\p\case-11-12-<type>.stl,
                    // with the type in lower case.
                    fn = Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(filename) + pn + "-" + tp.PartType.ToString().ToLowerInvariant() + ".stl";
                    tp.ApplyTransformationToMesh();
                    tp.SaveToFile(MeshFileFormat.Stl, fn);
                }
                // C:\p\case-11-12-<type>.stl becomes case-11-12-<type>.stl; Uri needs filename to
                // be an absolute path.
                fn = new Uri(filename).MakeRelativeUri(new Uri(fn)).ToString();
                d.PartsList.Add(
                    new ProjectFileXML.Part()
                    {
                        Filename = fn,
                        OcclusalAxis = tp.AxisOcclusal,
                        PartType = tp.PartType
                    });
            }
            XmlSerializer writer = new XmlSerializer(typeof(ProjectFileXML.DentalObjects));
            bool rv = true;
            // Only the XML write is caught; errors from STL saving or path handling propagate.
            try
            {
                using (FileStream file = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    writer.Serialize(file, d);
            }
            catch (Exception)
            {
                rv = false;
            }
            return rv;
        }
    }
}
