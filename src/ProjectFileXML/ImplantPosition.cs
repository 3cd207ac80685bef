using DentalBaseDotNet;
using System;

namespace ProjectFileXML
{
    /// <summary>
    /// Placement of one implant. Position, Axis and Orientation stay NaN until set.
    /// </summary>
    [Serializable, welnodor.GenerateXmlSerializerInclude()]
    public class ImplantPosition
    {
        public bool ImportGeometryInvertMesh = false;
        public Vec3 ImportGeometryAxisScrew = new Vec3( 0, 1, 0 );
        public Vec3 Position = Vec3.NaN;  // where is the point on which implant base is resting
        public Vec3 Axis = Vec3.NaN;  // the direction and length of the implant: [0, implant length/height,  0]
        public Vec3 Orientation = Vec3.NaN;  // which way should the top of the implant be pointing

        public EvreNor.CoordinateSystem CoordinateSystem;
        public string Library;              // the implant System Name
        public string Type;
        public string Subtype;

        public string ImportImplantGeometry;
        /// <summary>
        /// The filename and the hash are runtime only; XmlIgnore keeps them out of the file.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string ImplantPositionFilename;
        [System.Xml.Serialization.XmlIgnore]
        public string ImplantPositionFileHashSHA256;

        /// <summary>
        /// Both matrices default to Matrix4.Zero, not identity.
        /// </summary>
        public Matrix4 MatrixImplantGeometry = Matrix4.Zero; // from implant system database

        public Matrix4 TransformationMatrix = Matrix4.Zero; // contains rotation and scaling
    }
    
}
