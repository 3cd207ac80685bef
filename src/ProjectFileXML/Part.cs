/*
 * A tooth part record (type, file name, occlusal axis defaulting to NaN) and a container holding a
 * list of such parts.
 */
using DentalBaseDotNet;
using System.Collections.Generic;

namespace ProjectFileXML
{
    public class Part
    {
        public EvreNor.ToothPartType PartType;
        public string Filename = "";
        public Vec3 OcclusalAxis = Vec3.NaN;
    }

    public class DentalObjects
    {
        public List<Part> PartsList = new List<Part>();

    }

}
