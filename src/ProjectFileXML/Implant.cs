/*
 * Plain serializable records: an implant's axis, origin and orientation, each stored as three
 * separate floats, plus its system name, and a DICOM registration holding one matrix that defaults
 * to zero.
 */
using DentalBaseDotNet;

namespace ProjectFileXML
{
    [welnodor.GenerateXmlSerializerInclude()]
    public class Implant
    {
        public float AxisK;
        public float AxisJ;
        public float AxisI;
        public float OriginK;
        public float OriginJ;
        public float OriginI;
        public float OrientationK;
        public float OrientationJ;
        public float OrientationI;
        public string System;
    }

    public class DicomRegistration
    {
        public Matrix4 MatrixDicomToScans = Matrix4.Zero;
    }

}
