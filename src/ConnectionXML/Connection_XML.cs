/*
 * Plain data holders: DentalCADData groups a project name, info type and project matrix with a
 * list of PositionInformation entries, and UpdateResult carries a status, error code and message.
 */
using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using EvreNor;

namespace ConnectionXML
{
    public class PositionInformation
    {
        public ChangeType Action;      // setNew=>1, changed=>2, deleted=>3   //ChangeType
        /// <summary>
        /// The string fields start as empty strings rather than null.
        /// </summary>
        public string ObjectID = "";
        public string ObjectType = "";
        public int ToothNumber;
        public string Description = "";  //defect
        public string Filename = "";
        public string FilenameShort = "";
        /// <summary>
        /// Defaults to 1, so unset entries keep their size.
        /// </summary>
        public double ScaleFactor = 1;

        public Matrix4 MatrixGeometry;
        public CoordinateSystem CoordinateSystem;//KCS=1, RCS=2, OCCLUSION=11 AXES=12
    }

    public class DentalCADData
    {
        public string Project;
        public InfoType InfoType;
        public Matrix4 MatrixProject;
        /// <summary>
        /// Starts as an empty list, so new instances can take entries without a null check.
        /// </summary>
        public List<PositionInformation> Positions = new List<PositionInformation>();
    }

    public class UpdateResult
    {
        public ResultType Status;
        public int ErrorCode;
        public string Message;        // Fehlermeldung bzw. Informationen
    }
}
