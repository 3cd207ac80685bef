/*
 * Plain data classes describing articulator meshes, parts and decoration meshes, with public
 * fields and constructors that set their starting values.
 */
using DentalConfig;
using System;
using System.Collections.Generic;

namespace EvreNor
{
    [Serializable()]
    public class ArticulatorMesh
    {
        public String Filename;
        public String ColorDiffuse;
        public ArticulatorSides Side;
        public String Id;
        public ArticulatorMesh()
        {
            // Meshes not tied to one side of the articulator keep None.
            Side = ArticulatorSides.None;
        }
    }

    [Serializable()]
    public class ArticulatorParts
    {
        public ArticulatorDecorationMesh Incisalneedle;
        public ArticulatorDecorationMesh Frontplate;
        public ArticulatorDecorationMesh FrontplateRight;
        public ArticulatorDecorationMesh FrontplateLeft;

        public List<ArticulatorMesh> BennettInserts;
        public List<ArticulatorMesh> CondylarInserts;
        public ArticulatorParts()
        {
            Incisalneedle = null;
            Frontplate = null;
            FrontplateRight = null;
            FrontplateLeft = null;

            // The insert lists start empty, while the four decoration mesh fields start null and
            // stay null unless set.
            BennettInserts = new List<ArticulatorMesh>();
            CondylarInserts = new List<ArticulatorMesh>();
        }
    }

    [Serializable()]
    public class ArticulatorDecorations
    {
        public List<ArticulatorDecorationMesh> DecorationMeshes;

        public ArticulatorDecorations()
        {
            // Unlike the insert lists in ArticulatorParts, this list starts null, so code reading
            // it has to handle a missing list.
            DecorationMeshes = null;
        }
    }

    [Serializable()]
    public class ArticulatorDecorationMesh : ArticulatorMesh
    {
        public String ColorAmbient;
        public String ColorSpecular;
        public String ColorEmissive;
        public double ColorShininess;
        public ArticulatorDecorationMesh_Types Type;
        public String RenderEffectFile;

        public ArticulatorDecorationMesh()
        {
            // Inherits the file, diffuse color, side and id fields of ArticulatorMesh. Undefined
            // marks a decoration mesh whose type was never set.
            Type = ArticulatorDecorationMesh_Types.Undefined;
        }
    }
}
