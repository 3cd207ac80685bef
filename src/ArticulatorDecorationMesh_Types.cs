/*
 * Identifies each decoration mesh of an articulator model, one member per movable part, with left
 * and right pairs for the condyles, sideshifts, guides, retrusion blocks and inserts.
 */
using System;

namespace EvreNor;

[Serializable]
public enum ArticulatorDecorationMesh_Types
{
    LowerPartDecorations = 0,
    CondyleLeftDecorations = 1,
    CondyleRightDecorations = 2,
    UpperPartDecorations = 3,
    SideshiftLeftDecorations = 4,
    SideshiftRightDecorations = 5,
    CondylarguideLeftDecorations = 6,
    CondylarguideRightDecorations = 7,
    RetrusionBlockLeftDecorations = 8,
    RetrusionBlockRightDecorations = 9,
    IncisalNeedleDecorations = 10,
    FrontplateAdjustableAroundXZAxisDecorations = 11,
    FrontplateAdjustableAroundXAxisDecorations = 12,
    FrontplateAdjustableAroundXYAxisLeftDecorations = 13,
    FrontplateAdjustableAroundXYAxisRightDecorations = 14,
    BennettInsertLeftDecorations = 15,
    BennettInsertRightDecorations = 16,
    CondylarInsertLeftDecorations = 17,
    CondylarInsertRightDecorations = 18,
    /// <summary>
    /// Undefined sits at 19 in the middle of the range, and the two sideshift variants without
    /// condylar tilt follow it as 20 and 21, so values are not grouped by part.
    /// </summary>
    Undefined = 19,
    SideshiftLeftDecorationsWithoutCondylarTilt = 20,
    SideshiftRightDecorationsWithoutCondylarTilt = 21
}
