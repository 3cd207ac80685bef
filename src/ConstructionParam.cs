/*
 * Gives each construction parameter that can be set a fixed integer value, so that a stored number
 * and a member name identify the same setting. Most members take their value implicitly as one
 * more than the member declared before them, so declaration order is part of the numbering.
 * Besides UnknownParameter = 0, eight explicit assignments jump, restart or alias the count, and
 * the values 306, 307, 310, 312, 494 and 495 have no name. Values run from 0, which has two names,
 * up to 624. Data kept by member name, as XmlSerializer writes enums, breaks when a member is
 * renamed. Data kept as an integer breaks when values move.
 */
using System;
using System.Xml.Serialization;

namespace EvreNor
{
    #region Construction parameter definitions

    /// <summary>
    /// Represents the available construction parameters to be set.
    /// </summary>
    [Serializable]
    public enum ConstructionParam
    {
        /// <summary>
        /// Zero is the default value of the type, so a ConstructionParam field or array element
        /// that has never been assigned reads as UnknownParameter. None, declared near the end, is
        /// set to this member and therefore also means 0. Converting 0 to text may produce either
        /// name, while parsing either name yields 0.
        /// </summary>
        UnknownParameter = 0,                                       //  0
        /// <summary>
        /// From here through SegmentationCorrectionBrushSize every member is numbered implicitly,
        /// one above the member before it, so Shrinking is 1 and MinThickness is 2. Inserting,
        /// deleting or moving a member in this run renumbers every member after it, up to but not
        /// including MillingDiameterEverywhere, whose value is explicit. An integer stored before
        /// such a change would then resolve to a different parameter. Members appended after the
        /// last one leave existing values unchanged.
        /// </summary>
        Shrinking,                                                  //  1
        MinThickness,                                               //  2
        CementGapThickness,                                         //  3
        CementGapStart,                                             //  4
        CementGapEnd,                                               //  5
        CrownBorderHorizontalSize,                                  //  6
        CrownBorderVerticalSize,                                    //  7
        CrownBorderAngledSize,                                      //  8
        CrownBorderAngle,                                           //  9
        MillingDiameter,                                            // 10
        CrownAdditionalSpacingX,                                    // 11
        CrownAdditionalSpacingY,                                    // 12
        CrownAdditionalSpacingZ,                                    // 13
        MillingMode,                                                // 14
        BlockoutMode,                                               // 15
        ConnectorArea,                                              // 16
        MillingMachineAxes,                                         // 17
        /// <summary>
        /// The twelve telescope members come as Begin, End and Angle for each side, with the sides
        /// in the order mesial, distal, lingual, buccal. Each side's three values are therefore
        /// consecutive: mesial 18 to 20, distal 21 to 23, lingual 24 to 26 and buccal 27 to 29. The
        /// Begin member of side n, counting n from 0, is 18 + 3n, so buccal gives 18 + 9 = 27.
        /// </summary>
        TelescopeBeginMesial,                                       // 18
        TelescopeEndMesial,                                         // 19
        TelescopeAngleMesial,                                       // 20
        TelescopeBeginDistal,                                       // 21
        TelescopeEndDistal,                                         // 22
        TelescopeAngleDistal,                                       // 23
        TelescopeBeginLingual,                                      // 24
        TelescopeEndLingual,                                        // 25
        TelescopeAngleLingual,                                      // 26
        TelescopeBeginBuccal,                                       // 27
        TelescopeEndBuccal,                                         // 28
        TelescopeAngleBuccal,                                       // 29
        MoveToAntagonistThreshold,                                  // 30
        DistanceToAntagonist,                                       // 31
        DistanceToGingiva,                                          // 32
        DistanceToNeighbor,                                         // 33
        AdjustToNeighborPullCutDepth,                               // 34
        /// <summary>
        /// Right and left pairs don't share one order. BennettAngle lists Left first (35, 36).
        /// TiltCondylarGuide (37, 38), RotationAxis (39, 40), RotationFrontplateY (42, 43) and
        /// ImmediateSideshift (46, 47) list Right first. The Right partner of a Left member is
        /// therefore one above it for BennettAngle but one below it for the others.
        /// </summary>
        BennettAngleLeft,                                           // 35
        BennettAngleRight,                                          // 36
        TiltCondylarGuideRight,                                     // 37
        TiltCondylarGuideLeft,                                      // 38
        RotationAxisRight,                                          // 39
        RotationAxisLeft,                                           // 40
        HeightIncisalNeedleOffset,                                  // 41
        RotationFrontplateYRight,                                   // 42
        RotationFrontplateYLeft,                                    // 43
        RotationFrontplateZ,                                        // 44
        TiltFrontplate,                                             // 45
        ImmediateSideshiftRight,                                    // 46
        ImmediateSideshiftLeft,                                     // 47
        Retrusion,                                                  // 48
        /// <summary>
        /// Holds 49. Its thimble crown counterpart,
        /// ThimbleCrownUntouchableZoneNearPreparationMargin, is 385, just outside the block of
        /// thimble crown settings that runs from 386 to 409.
        /// </summary>
        UntouchableZoneNearPreparationMargin,                       // 49
        AbutmentToGingivaAngle,                                     // 50
        ConnectorBelowContact,                                      // 51
        ConnectorLingualOfContactAnterior,                          // 52
        EmergenceProfileMinThickness,                               // 53
        InlayThicknessRunOutDistance,                               // 54
        OverpressMinThickness,                                      // 55
        OverpressAdditionalSpacing,                                 // 56
        OverpressCutoff,                                            // 57
        FreeformBrushSize,                                          // 58
        FreeformStrength,                                           // 59
        AbutmentShrinking,                                          // 60
        AbutmentMinThicknessInsertionAngle,                         // 61
        AbutmentMinThicknessGingivaTop,                             // 62
        AbutmentEmergenceProfileSupportRadiusOffset,                // 63
        AbutmentEmergenceProfileSupportRadiusOffsetAngle,           // 64
        AbutmentEmergenceProfileMaxPenetration,                     // 65
        AbutmentEmergenceProfileMaxDistance,                        // 66
        AbutmentEmergenceProfileHeightOnGingivaBorder,              // 67
        CrownBlockoutAngle,                                         // 68
        /// <summary>
        /// ConnectorArea sits at 16, while this flag and ConnectorWidth and ConnectorHeight take 69
        /// to 71. Members that belong together by name are often far apart in value here, so a
        /// numeric range does not select a family of parameters. The Short and Medium connector
        /// sets at 207 to 214 do follow the same Distance, Area, Width, Height order as one
        /// another.
        /// </summary>
        ConnectorUseWidthAndHeightInsteadOfArea,                    // 69
        ConnectorWidth,                                             // 70
        ConnectorHeight,                                            // 71
        AbutmentMinThicknessNearScrewChannel,                       // 72
        AbutmentEmergenceProfileObesityDefaultTop,                  // 73
        AbutmentEmergenceProfileObesityDefaultBottom,               // 74
        AbutmentMinThickness,                                       // 75
        AbutmentMillingDiameter,                                    // 76
        AbutmentMinEmergenceBoundaryAngle,                          // 77
        AbutmentEnableAlwaysAssureOcclusalSurfaceDistance,          // 78
        /// <summary>
        /// The five AssureDistance members are ordered O, M, D, B, L and take 79 to 83.
        /// ScrewHoleDesignDistanceO, right after them at 84, has no M, D, B or L counterparts. The
        /// other ScrewHoleDesign members sit much later, at 192 to 194.
        /// </summary>
        AbutmentAssureDistanceO,                                    // 79
        AbutmentAssureDistanceM,                                    // 80
        AbutmentAssureDistanceD,                                    // 81
        AbutmentAssureDistanceB,                                    // 82
        AbutmentAssureDistanceL,                                    // 83
        ScrewHoleDesignDistanceO,                                   // 84
        ScrewChannelManualDiameter,                                 // 85
        /// <summary>
        /// CrownAdaptation has a single margin member at 87. The veneer adaptation set at 115 to
        /// 118 has a first and a second margin and adds a smoothing flag, so the two sets do not
        /// line up member for member.
        /// </summary>
        CrownAdaptationShapePreservation,                           // 86
        CrownAdaptationMarginForShapePreservation,                  // 87
        TelescopeAcuteMaterialAngle,                                // 88
        TelescopeAcuteMaterialAngleHeight,                          // 89
        TelescopeMillingDiameterTop,                                // 90
        InlayAdditionalSpacing,                                     // 91
        OverpressMinThicknessBoundaryRadius,                        // 92
        OverpressVestibularRatio,                                   // 93
        OverpressVestibularRatioFrontOnly,                          // 94
        TelescopeMillingDiameterFriction,                           // 95
        MaxTelescopeHeight,                                         // 96
        MaxBarPillarHeight,                                         // 97
        MaxAbutmentHeight,                                          // 98
        MinThicknessOcclusalOffset,                                 // 99
        AbutmentMinThicknessOcclusalOffset,                         //100
        MinThicknessNearPreparationMargin,                          //101
        MinThicknessFullDistanceToPreparationMargin,                //102
        MinThicknessReducedValue,                                   //103
        CrownAdditionalPreparationMarginExtension,                  //104
        BiteSplintBlockOutOffset,                                   //105
        BiteSplintBlockOutAngle,                                    //106
        BiteSplintMaxAllowedUndercut,                               //107
        BiteSplintBottomMorphologicalClosureRadius,                 //108
        BiteSplintThicknessOcclusal,                                //109
        BiteSplintThicknessPeripheral,                              //110
        BiteSplintTopMorphologicalClosureRadius,                    //111
        BiteSplintTopDesiredImpressionDepth,                        //112
        ProstheticBaseThickness,                                    //113
        ProstheticBaseMorphologicalClosureRadius,                   //114
        VeneerAdaptationShapePreservation,                          //115
        VeneerAdaptationFirstMarginForShapePreservation,            //116
        VeneerAdaptationSecondMarginForShapePreservation,           //117
        VeneerAdaptationApplySmoothing,                             //118
        HybridCrownMillingDiameter,                                 //119
        /// <summary>
        /// The three numbered members take 120, 121 and 122 in the order of their digits.
        /// HybridCrownParameterN therefore equals 119 + N, but only while the run above stays
        /// unchanged.
        /// </summary>
        HybridCrownParameter1,                                      //120
        HybridCrownParameter2,                                      //121
        HybridCrownParameter3,                                      //122
        CrownAdditionalSpacingZOnTop,                               //123
        CrownAdditionalSpacingZOnTopDistance,                       //124
        /// <summary>
        /// Protrusion is 125. The laterotrusion pair follows with Right at 126 before Left at 127,
        /// the same Right-first order as most side pairs above. Retrusion stands apart at 48.
        /// </summary>
        Protrusion,                                                 //125
        LaterotrusionRight,                                         //126
        LaterotrusionLeft,                                          //127
        MaxScrewChannelEditHeight,                                  //128
        ProvisionalCrownShoulderWidth,                              //129
        ProvisionalCrownShoulderSlope,                              //130
        ProvisionalCrownTaperSlope,                                 //131
        MillingDiameterFlatToolRatio,                               //132
        ModelCutWidth,                                              //133
        ModelPlateClearance,                                        //134
        ModelWallThickness,                                         //135
        ModelPinHeight,                                             //136
        ModelShaftGapHorizontal,                                    //137
        ModelDitchWidth,                                            //138
        ModelDitchDepthAvg,                                         //139
        ModelBottomPinGrooveWidth,                                  //140
        ModelBottomPinGrooveDepth,                                  //141
        /// <summary>
        /// Keeps 142 occupied within the implicit run. Removing it would move
        /// ModelMillingHeadDiameter from 143 to 142 and lower each later member by one, ending with
        /// SegmentationCorrectionBrushSize at 304. The shift stops at MillingDiameterEverywhere
        /// because its 308 is given explicitly.
        /// </summary>
        LegacyUnused,                                               //142
        ModelMillingHeadDiameter,                                   //143
        ModelSupportPinDiameter,                                    //144
        ModelSupportPinBulgeHeight,                                 //145
        ModelConcavity,                                             //146
        ModelWallMorphologicalClosureDiameter,                      //147
        ModelShaftGapVertical,                                      //148
        ModelPreparationMarginExtrusion,                            //149
        ProstheticToothRotationLockDepth,                           //150
        ProstheticToothRotationLockWidth,                           //151
        ProstheticToothRotationLockRatio,                           //152
        ProstheticBaseCervicalThickness,                            //153
        PrepInspectDefaultMaxAngle,                                 //154
        PrepInspectDefaultMaxDistance,                              //155
        ModelSupportPinLedgeHeight,                                 //156
        ModelOmitDiePin,                                            //157
        ModelFrictionPadRadius,                                     //158
        ModelFrictionPadGap,                                        //159
        ModelSeatingAreaWidth,                                      //160
        ModelMinimumPinCircumference,                               //161
        AdditionalBlockOutAngleAfterCementGap,                      //162
        CementGapBorderSmoothing,                                   //163
        ProstheticBaseToothPocketOffset,                            //164
        ProstheticBaseToothPocketInsertionDirectionAngleLimit,      //165
        MaxProvisionalCrownBorderSharpness,                         //166
        ProstheticToothMinThickness,                                //167
        LingualBandHeight,                                          //168
        LingualBandAngle,                                           //169
        LingualBandDegreeToSecondPoint,                             //170
        AutomaticPlacementIntersection,                             //171
        ProstheticBaseBottomBlockOutOffset,                         //172
        ProstheticBaseBottomBlockOutAngle,                          //173
        ProstheticBaseBottomMaxAllowedUndercut,                     //174
        ProstheticBaseBottomMorphologicalClosureRadius,             //175
        ModelPedestalHeight,                                        //176
        ModelMinimumThicknessAroundPins,                            //177
        /// <summary>
        /// These two take 178 and 179, each 120 above FreeformBrushSize (58) and FreeformStrength
        /// (59). That distance comes only from declaration order and is not a rule the enum keeps,
        /// so code should name the member rather than add an offset.
        /// </summary>
        FreeformBrushSizeForHugeMeshes,                             //178
        FreeformStrengthForHugeMeshes,                              //179
        EndoBottomBorder,                                           //180
        AbutmentEmergenceProfileCutOffset,                          //181
        BiteSplintAllowDesignOnPalate,                              //182
        VirtualGingivaDesignBaseThickness,                          //183
        VirtualGingivaDesignBaseCervicalThickness,                  //184
        VirtualGingivaDesignBaseMorphologicalClosureRadius,         //185
        VirtualGingivaDesignBottomBlockOutOffset,                   //186
        VirtualGingivaDesignBottomBlockOutAngle,                    //187
        VirtualGingivaDesignBottomMaxAllowedUndercut,               //188
        VirtualGingivaDesignBottomMorphologicalClosureRadius,       //189
        AbutmentMinThicknessOcclusalOffsetAboveAngulatedScrewChannel,//190
        ProstheticToothAddRotationLock,                             //191
        ScrewHoleDesignThickness,                                   //192
        ScrewHoleDesignMode,                                        //193
        ScrewHoleDesignSnapToReducedPart,                           //194
        /// <summary>
        /// The production blank restriction members come in three groups of Type, Width, Length and
        /// Height: general at 195 to 198, abutment at 199 to 202 and single crown at 203 to 206. In
        /// the third group the type member ends in TypeSingleCrown, while its three sizes end in
        /// BridgeSingleCrown. A name built from one shared prefix and suffix therefore does not
        /// match all four members of that group for Enum.Parse.
        /// </summary>
        ProductionBlankRestrictionType,                             //195
        ProductionBlankRestrictionWidth,                            //196
        ProductionBlankRestrictionLength,                           //197
        ProductionBlankRestrictionHeight,                           //198
        ProductionBlankRestrictionTypeAbutment,                     //199
        ProductionBlankRestrictionWidthAbutment,                    //200
        ProductionBlankRestrictionLengthAbutment,                   //201
        ProductionBlankRestrictionHeightAbutment,                   //202
        ProductionBlankRestrictionTypeSingleCrown,                  //203
        ProductionBlankRestrictionWidthBridgeSingleCrown,           //204
        ProductionBlankRestrictionLengthBridgeSingleCrown,          //205
        ProductionBlankRestrictionHeightBridgeSingleCrown,          //206
        /// <summary>
        /// The Short set (207 to 210) and the Medium set (211 to 214) list Distance, Area, Width
        /// and Height in the same order. A Medium member is therefore exactly four above its Short
        /// counterpart; for example, ConnectorAreaMedium is 212 and ConnectorAreaShort is 208.
        /// </summary>
        ConnectorDistanceShort,                                     //207
        ConnectorAreaShort,                                         //208
        ConnectorWidthShort,                                        //209
        ConnectorHeightShort,                                       //210
        ConnectorDistanceMedium,                                    //211
        ConnectorAreaMedium,                                        //212
        ConnectorWidthMedium,                                       //213
        ConnectorHeightMedium,                                      //214
        /// <summary>
        /// MaximumBridgeLength and MaximumBridgeExtension take 215 and 216. The bridge pontic and
        /// unit counts with similar names come much later, at 326 to 329, after the explicit 325.
        /// </summary>
        MaximumBridgeLength,                                        //215
        MaximumBridgeExtension,                                     //216
        /// <summary>
        /// CementGapTopThickness is 217, far from CementGapThickness at 3 and from CementGapStart
        /// and CementGapEnd at 4 and 5. The thimble crown copies of all four sit together at 386 to
        /// 389, with the top thickness first.
        /// </summary>
        CementGapTopThickness,                                      //217
        VirtualStumpShoulderWidth,                                  //218
        VirtualStumpTaperSlope,                                     //219
        VirtualCrownMillingMode,                                    //220
        VirtualCrownMillingDiameter,                                //221
        VirtualGingivaDesignMillingMode,                            //222
        VirtualGingivaDesignMillingDiameter,                        //223
        LoadBridgeModels,                                           //224
        AngulatedScrewChannelType,                                  //225
        MillingDiameterBullnoseToolCompensationMode,                //226
        VirtualGingivaDesignMode,                                   //227
        VirtualStumpOcclusalSpacing,                                //228
        AdditionalBlockOutAfterCementGap,                           //229
        MergePartsSuitableForPrinting,                              //230
        CementGapBrushMode,                                         //231
        ImplantCloseHoleMode,                                       //232
        EmergenceProfileMinThicknessMode,                           //233
        MaxAngulationAbutmentAdditionalLimit,                       //234
        ConnectorPullDownToVirtualGingiva,                          //235
        ConnectToothToToothDirectlyMode,                            //236
        ConnectToothToToothDirectlyUnconstraintMinArea,             //237
        ShrinkingGingiva,                                           //238
        MinThicknessGingivaDesign,                                  //239
        ShrinkingGingivaOffsetToPreservedTeeth,                     //240
        ShrinkingPonticMinThickness,                                //241
        ShrinkingBottom,                                            //242
        ShrinkingGingivaBottom,                                     //243
        AttachmentSafetyRadiusOnToothMargin,                        //244
        VirtualGingivaSafetyRadiusOnToothMargin,                    //245
        LingualBandIsFullCollar,                                    //246
        VirtualStumpSmoothness,                                     //247
        VirtualWaxupBottomIncludeGingivaScan,                       //248
        WaxupSafetyRadiusBelowToothMargin,                          //249
        WaxupSafetyRadiusBelowImplantMargin,                        //250
        VirtualGingivaBridgeConnectorDisabled,                      //251
        MaxScrewChannelAngleAdditionalLimit,                        //252
        MaxScrewChannelAngleAdditionalLimitToAbutmentTop,           //253
        MinThicknessGingivaDesignMode,                              //254
        /// <summary>
        /// In this run of additional limits the Max and Min order changes. Abutment height relative
        /// to the implant reference point and post height list Max first (255, 256 and 257, 258).
        /// Gingival margin height and diameter list Min first (259, 260 and 261, 262). The taper
        /// pair at 264 and 265 also lists Min first.
        /// </summary>
        MaxAbutmentHeightRelativeToImplantReferencePointAdditionalLimit,  //255
        MinAbutmentHeightRelativeToImplantReferencePointAdditionalLimit,  //256
        MaxAbutmentPostHeightAdditionalLimit,                       //257
        MinAbutmentPostHeightAdditionalLimit,                       //258
        MinAbutmentGingivalMarginHeightAdditionalLimit,             //259
        MaxAbutmentGingivalMarginHeightAdditionalLimit,             //260
        MinAbutmentGingivalMarginDiameterAdditionalLimit,           //261
        MaxAbutmentGingivalMarginDiameterAdditionalLimit,           //262
        LingualBandHeightGingiva,                                   //263
        MinAngulationAbutmentTaperAdditionalLimit,                  //264
        MaxAngulationAbutmentTaperAdditionalLimit,                  //265
        LingualBandDistanceToTeethGingiva,                          //266
        ModelGingivaMaskMinThickness,                               //267
        ModelGingivaMaskGapWidth,                                   //268
        ModelGingivaMaskImplantTopOffset,                           //269
        CopyAndPasteToothAllowCopyFromReconstruction,               //270
        ModelGingivaMaskRetentionBallDiameter,                      //271
        ModelGingivaMaskRetentionBallSeparation,                    //272
        LoadToothModelForceUsingPonticMode,                         //273
        VirtualStumpGeneralThickness,                               //274
        VirtualStumpLingualThickness,                               //275
        ProstheticBaseBottomOffsetToScanData,                       //276
        ProstheticToothEnforceNesting,                              //277
        FreeformBrushSizeForProsthetic,                             //278
        PartialBlockoutAngle,                                       //279
        SurgicalGuideBottomBlockOutOffset,                          //280
        SurgicalGuideBottomBlockOutAngle,                           //281
        SurgicalGuideBottomMorphologicalClosureRadius,              //282
        SurgicalGuideBottomMillingDiameter,                         //283
        SurgicalGuideBottomMaxAllowedUndercut,                      //284
        SurgicalGuideTopThickness,                                  //285
        SurgicalGuideTopMorphologicalClosureRadius,                 //286

        /// <summary>
        /// From here on, blank lines only group members for reading and have no effect on
        /// numbering. This member still continues the run at 287, one above
        /// SurgicalGuideTopMorphologicalClosureRadius.
        /// </summary>
        ModelGingivaMaskImplantSupportWidth,                        //287

        /// <summary>
        /// The five sleeve pillar members take 288 to 292 in the order RimThickness, RimHeight,
        /// SmoothEdgesRadius, TopClearanceRadius, EnableAutoTopClearanceRadius. The
        /// TopClearanceHeight member with the same prefix is at 362, and the sleeve support
        /// geometry offsets are at 318 and 433.
        /// </summary>
        SurgicalGuideSleevePillarRimThickness,                      //288
        SurgicalGuideSleevePillarRimHeight,                         //289
        SurgicalGuideSleevePillarSmoothEdgesRadius,                 //290
        SurgicalGuideSleevePillarTopClearanceRadius,                //291
        SurgicalGuideSleevePillarEnableAutoTopClearanceRadius,      //292

        ConnectorCrownBorderSafetySideDist,                         //293
        ConnectorCrownBorderSafetyHeightAbove,                      //294
        ConnectorCrownBorderSafetyHeightBelow,                      //295
        EmergenceProfileMinHeightAboveImplantBoundary,              //296
        PreparationMarginIsSubgingivaMode,                          //297

        ModelSeatingAreaAngle,                                      //298

        ModelDieShaftTaperAngle,                                    //299
        ModelDieShaftWedgeAngle,                                    //300

        ModelDieShaftVerticalChamfers,                              //301
        
        FreeformPaintAndPullBrushSizeFaceModel,                     //302

        FreeformStrengthForFaceModel,                               //303

        ModelWallBottomSill,                                        //304

        /// <summary>
        /// Ends the implicit run begun at Shrinking, at 305. A member inserted between here and
        /// MillingDiameterEverywhere without its own value takes 306, and a second one takes 307. A
        /// third would take 308 and duplicate MillingDiameterEverywhere.
        /// </summary>
        SegmentationCorrectionBrushSize,                            //305

        /// <summary>
        /// The explicit 308 leaves 306 and 307 unnamed. Casting either integer to ConstructionParam
        /// still compiles and runs, because an enum variable can hold any value of its underlying
        /// int. However, Enum.IsDefined reports false for such a value, and ToString returns its
        /// digits instead of a name.
        /// </summary>
        MillingDiameterEverywhere = 308,                            //308
        MillingDiameterPreplineSmoothDist,                          //309

        /// <summary>
        /// Setting 311 leaves 310 unnamed, just after MillingDiameterPreplineSmoothDist takes 309
        /// implicitly from the 308 above it.
        /// </summary>
        AdaptEmergenceCutDist = 311,                                //311

        /// <summary>
        /// Declared out of numeric order with 324, which lies above the values of the next eleven
        /// members. Because the next member sets 313 explicitly, 312 is left unnamed and the count
        /// continues below this member's value rather than above it.
        /// </summary>
        ModelDitchHeightAvg = 324,                                  //324
        /// <summary>
        /// The explicit 313 restarts the implicit count below the 324 just assigned. The four
        /// MinEngineBuild members take 313 to 316, with plain MinEngineBuild last, and the run then
        /// continues up to 323.
        /// </summary>
        MinEngineBuildImplantPlanning = 313,                        //313
        MinEngineBuildDentalCAD,                                    //314
        MinEngineBuildChairsideCAD,                                 //315
        MinEngineBuild,                                             //316

        BridgeLengthMeasureMode,                                    //317

        SurgicalGuideSleeveSupportGeometryOffsetRadial,             //318
        AbutmentMinThicknessNearScrewChannelEnforceBelowSurfaceDistance, //319

        SurgicalGuideImplantRotationMarkerType,                     //320

        SurgicalGuideImplantRotationMarkerRadius,                   //321
        SurgicalGuideImplantRotationMarkerDistanceToSleeve,         //322

        /// <summary>
        /// Ends the run started at 313 with 323, one below ModelDitchHeightAvg's 324. A member
        /// inserted between here and AllowSplitForSLMOptimizedBridgesAndBars without its own value
        /// would also get 324. C# accepts duplicate values, so this would compile, but both names
        /// would stand for one number and could not be told apart once converted to an integer.
        /// </summary>
        BridgeInsertionAxisDivergenceMode,                          //323

        /// <summary>
        /// The explicit 325 resumes directly after ModelDitchHeightAvg's 324. Left implicit, this
        /// member would follow BridgeInsertionAxisDivergenceMode at 323 and take 324 itself.
        /// </summary>
        AllowSplitForSLMOptimizedBridgesAndBars = 325,              //325

        /// <summary>
        /// The four bridge size members take 326 to 329 implicitly from the 325 above. They sit far
        /// from MaximumBridgeLength and MaximumBridgeExtension at 215 and 216.
        /// </summary>
        MaximumBridgeSegmentPontics,                                //326
        MaximumBridgeExtensionPontics,                              //327
        MaximumBridgeOverallUnits,                                  //328
        BridgeUnitsShort,                                           //329

        PreReducedToothLibraryEnabled,                              //330

        AttachmentInFreeformEnabled,                                //331
        AttachmentInFreeformModelEnabled,                           //332
        ModelBuilderTextAttachmentTabVisibleMaterialDependent,      //333

        AnatomicSplitCrownMinThickness,                             //334

        SaveAdditionalEnlargedPartUpscalePrecentage,                //335
        SaveAdditionalEnlargedPartAdditionalBoundaryLength,         //336
        
        PreReducedToothLibraryAllowRetention,                       //337

        FreeformTextAttachmentsAvailable,                           //338

        ModelImplantLabAnalogOffsetHorizontal,                      //339
        ModelImplantLabAnalogOffsetVertical,                        //340

        PreReducedToothLibraryAllowThimble,                         //341

        ImmediateLoadAdditionalSpacingRadial,                       //342
        ImmediateLoadAdditionalSpacingAxial,                        //343

        FreeformTextAttachmentsAvailableForOverpress,               //344
        FreeformTextAttachmentsAvailableForAbutment,                //345

        /// <summary>
        /// The paint and pull brush sizes are split across the enum. The face model size is 302,
        /// while its elastic variant and the plain and elastic general sizes take 346, 347 and 348
        /// here.
        /// </summary>
        FreeformPaintAndPullBrushElasticSizeFaceModel,              //346
        FreeformPaintAndPullBrushSize,                              //347
        FreeformPaintAndPullBrushElasticSize,                       //348
        
        SurgicalGuideCustomImplantRotationMarkerType,               //349

        ProstheticBaseToothPocketMode,                              //350

        ModelImplantSupportWidth,                                   //351
        ModelImplantSupportHeightOffset,                            //352
        ModelImplantSupportBevelRatio,                              //353
        ModelImplantSupportBevelAngle,                              //354
        
        ModelImplantSupportGingivaMaskDepth,                        //355

        ProstheticToothFreeformMode,                                //356

        SurgicalGuideMinThickness,                                  //357

        CrownBottomInsertionAngleBetweenTeethLimit,                 //358
        CrownBottomInsertionAngleToAverageLimit,                    //359

        AdaptEmergenceCutDistActive,                                //360

        ProstheticToothScalingMode,                                 //361

        SurgicalGuideSleevePillarTopClearanceHeight,                //362

		/// <summary>
		/// Takes 363. The other rotation marker members sit at 320 to 322 and the custom marker
		/// type at 349, so this family has no common range of values.
		/// </summary>
		SurgicalGuideImplantRotationMarkerCount,                    //363

        OffsetSubstructureThickness,                                //364
        OffsetSubstructureCervicalThickness,                        //365
        OffsetSubstructureMorphologicalClosureRadius,               //366
        OffsetSubstructureSafetyRadiusOnToothMargin,                //367

        VirtualExtractionOrCopyInWizardMode,                        //368
        VirtualToothExtractionAdditionalExtractionArea,             //369

        VirtualGingivaThimbleCrownClearance,                        //370
        ThimbleCrownBorderHorizontalSize,                           //371
        ThimbleCrownBorderVerticalSize,                             //372
        ThimbleCrownBorderAngledSize,                               //373
        ThimbleCrownBorderAngle,                                    //374
        ThimbleCrownVirtualGingivaCervicalHorizontal,               //375
        ThimbleCrownVirtualGingivaCervicalVertical,                 //376

        AbutmentMinDistanceToToothVisualization,                    //377

        ModelPedestalHeightPlateless,                               //378

        ProstheticMonoblockMode,                                    //379
        ProstheticMonoblockMergePartsSuitableForPrinting,           //380

        JawCorrectionAngleSliderIncrement,                          //381
        JawCorrectionHeightSliderIncrement,                         //382

        ProstheticBaseToothPocketAdaptBridgeOffsetScale,            //383
        ProstheticBaseToothPocketAdaptBridgeOffsetMinimum,          //384

        ThimbleCrownUntouchableZoneNearPreparationMargin,           //385

        /// <summary>
        /// The 24 thimble crown members from 386 to 409 repeat names of crown parameters scattered
        /// through the enum. For example, CementGapThickness is 3 against
        /// ThimbleCrownCementGapThickness at 387, and MinThickness is 2 against
        /// ThimbleCrownMinThickness at 405. No single offset maps one set onto the other, so any
        /// correspondence has to be written out member by member.
        /// </summary>
        ThimbleCrownCementGapTopThickness,                          //386
        ThimbleCrownCementGapThickness,                             //387
        ThimbleCrownCementGapStart,                                 //388
        ThimbleCrownCementGapEnd,                                   //389
        ThimbleCrownAdditionalSpacingX,                             //390
        ThimbleCrownAdditionalSpacingY,                             //391
        ThimbleCrownAdditionalSpacingZ,                             //392
        ThimbleCrownAdditionalSpacingZOnTop,                        //393
        ThimbleCrownAdditionalSpacingZOnTopDistance,                //394
        ThimbleCrownMillingMode,                                    //395
        ThimbleCrownMillingDiameter,                                //396
        ThimbleCrownMillingDiameterEverywhere,                      //397
        ThimbleCrownMillingDiameterFlatToolRatio,                   //398
        ThimbleCrownMillingDiameterBullnoseToolCompensationMode,    //399
        ThimbleCrownBlockoutMode,                                   //400
        ThimbleCrownBlockoutAngle,                                  //401
        ThimbleCrownAdditionalBlockOutAfterCementGap,               //402
        ThimbleCrownAdditionalBlockOutAngleAfterCementGap,          //403
        ThimbleCrownAdditionalPreparationMarginExtension,           //404
        ThimbleCrownMinThickness,                                   //405
        ThimbleCrownMinThicknessNearPreparationMargin,              //406
        ThimbleCrownMinThicknessFullDistanceToPreparationMargin,    //407
        ThimbleCrownMinThicknessOcclusalOffset,                     //408
        ThimbleCrownDesignMode,                                     //409

        ProstheticToothWriteAdvancedCAMSTLFlags,                    //410

        ModelDieShaftTaperHeightLimit,                              //411

        ProstheticToothApproximalAdaptationDisabled,                //412

        AdaptToGingivaSmoothLevel,                                  //413
        AdaptToGingivaSmoothRadius,                                 //414

        /// <summary>
        /// The fixation pillar members take 415 to 421, but in a different order from the surgical
        /// guide sleeve pillar members at 288 to 292. Here SmoothEdgesRadius (416) comes before
        /// RimHeight (417), and TopClearanceHeight (418) and the support geometry offset (420) sit
        /// inside the group. A position within one group therefore does not match the same position
        /// in the other.
        /// </summary>
        FixationPillarRimThickness,                                 //415
        FixationPillarSmoothEdgesRadius,                            //416
        FixationPillarRimHeight,                                    //417
        FixationPillarTopClearanceHeight,                           //418
        FixationPillarTopClearanceRadius,                           //419
        FixationSupportGeometryOffsetRadial,                        //420
        FixationPillarEnableAutoTopClearanceRadius,                 //421

        /// <summary>
        /// The five connector shape members run from 422 to 426. The two later connector shape
        /// modes take 438 and 439, separated from them by eleven other members.
        /// </summary>
        ConnectorShapeType,                                         //422
        ConnectorShapeCircularity,                                  //423
        ConnectorShapeEllipticity,                                  //424
        ConnectorShapeExcentricX,                                   //425
        ConnectorShapeExcentricY,                                   //426

        /// <summary>
        /// ModelShaftGapHorizontal itself is 137. Its dynamic difference and the start and end of
        /// its dynamic range follow here as 427, 428 and 429, with start before end.
        /// </summary>
        ModelShaftGapHorizontalDynamicDifference,                   //427
        ModelShaftGapHorizontalDynamicRangeStart,                   //428
        ModelShaftGapHorizontalDynamicRangeEnd,                     //429

        ProstheticToothCorrectPlacementKeepPosteriorsInModelAnalysisLimits,  //430

        EmergenceProfileMinThicknessFullDistanceToPreparationMargin,//431

        FixationSupportGeometrySleevelessOffsetRadial,              //432
        SurgicalGuideSleeveSupportGeometrySleevelessOffsetRadial,   //433

        ImplantRestorationsMaxRelativeAngleWarningThreshold,        //434

        BiteSplintToothMode,                                        //435

        AdaptToGingivaHardDirectCutMode,                            //436

        ModelTiltedDieIsSkewed,                                     //437

        ConnectorShapeMillingCompensationOnBottomMode,              //438
        ConnectorShapeBulgeAvoidanceMode,                           //439

        ProstheticBaseToothPocketAdaptBridgeMillingDiameter,        //440
        ProstheticBaseToothPocketAdaptBridgeMillingDiameterMode,    //441

        /// <summary>
        /// The seven prosthetic base members from 442 to 448 carry prefixed forms of parameters
        /// found near the top. For example, MillingMachineAxes is 17 against
        /// ProstheticBaseMillingMachineAxes at 442, and MillingDiameter is 10 against
        /// ProstheticBaseMillingDiameter at 443. The order within this group differs from the value
        /// order of those originals.
        /// </summary>
        ProstheticBaseMillingMachineAxes,                           //442
        ProstheticBaseMillingDiameter,                              //443
        ProstheticBaseMillingMode,                                  //444
        ProstheticBaseBlockoutMode,                                 //445
        ProstheticBaseMinThickness,                                 //446
        ProstheticBaseMinThicknessUnderTeeth,                       //447
        ProstheticBaseToothPocketOffsetAnterior,                    //448

        VirtualToothExtractionGingivaCollapseStrength,              //449

        VirtualWaxupBottomMillingMode,                              //450
        VirtualWaxupBottomMillingDiameter,                          //451

        ConnectorMinimumDistanceToScanDataOnBottomMode,             //452
        ConnectorMinimumDistanceToScanDataOnBottom,                 //453

        ProstheticToothBottomSmoothing,                             //454

        AbutmentSidewardBlockoutMode,                               //455
        AbutmentSidewardBlockoutAngle,                              //456

        AbutmentMillingDiameterConsiderInCrownBottomBlockoutMode,   //457
        
        WaxupSubstructureScanBottomBlockoutAlgorithm,               //458

        WaxupBottomImplantTypeSubstructureScanVirtualGingivaBottomInWizard, //459


        BiteSplintToothTrimBottomMode,                              //460
        BiteSplintToothTrimBottomHeightOffset,                      //461

        BlockoutUndercutFreeformStrength,                           //462
        BlockoutUndercutFreeformBrushSize,                          //463

        ProstheticBaseToothPocketBlockoutAngle,                     //464
        UndercutVisualizationMinimum,                               //465
        UndercutVisualizationMaximum,                               //466

        VirtualGingivaExportToFileMode,                             //467

        PartialFrameworkGingivaAdaptToothPocketWizardMode,          //468
        PartialFrameworkBridgeConnectorWizardMode,                  //469
        VirtualGingivaConnectToNextBridge,                          //470

        MinThicknessSpecialHandling,                                //471
        MinThicknessCutToAntagonistDistance,                        //472
        MinThicknessCutToAdjacentDistance,                          //473

        SurgicalGuideBottomMillingMode,                             //474

        ModelProvisionalCrownGap,                                   //475

        /// <summary>
        /// The eight AbutmentV2 members here take 476 to 483. Other AbutmentV2 members appear at
        /// 486, 499 and 500, 516 and 517, 530 and 531, 551 and 580, so this prefix does not mark a
        /// contiguous range either.
        /// </summary>
        AbutmentV2ShowMaintainTopMarginSizeToggle,                  //476
        AbutmentV2MaintainTopMarginSizeWhenEditingTopSide,          //477
        AbutmentV2DefaultTopSideMarginSize,                         //478
        AbutmentV2ShowTopMarginSizeSlider,                          //479
        AbutmentV2NumberOfInitialTopSideAnteriorUserControlPoints,  //480
        AbutmentV2NumberOfInitialTopSidePremolarUserControlPoints,  //481
        AbutmentV2NumberOfInitialTopSideMolarUserControlPoints,     //482
        AbutmentV2MaintainTopMarginSize,                            //483

        CopyInWizardMode,                                           //484

        VirtualExtractionInWizardMode,                              //485

        AbutmentV2DefaultTopSideAngularity,                         //486

        /// <summary>
        /// The seven oversize surface members take 487 to 493, ending the implicit run that began
        /// at 325. The next member's explicit 496 leaves 494 and 495 unnamed.
        /// </summary>
        SaveAdditionalFullDentureOversizeSurfaceMode,               //487
        SaveAdditionalFullDentureOversizeSurfaceOffset,             //488
        SaveAdditionalFullDentureOversizeSurfaceOffsetSafetyFactor, //489
        SaveAdditionalFullDentureOversizeSurfaceMeshReductionQualityFactor,    //490
        SaveAdditionalFullDentureOversizeSurfaceFadingToBoundary,                       //491
        SaveAdditionalFullDentureOversizeSurfaceMaxTrianglesOnBase,                     //492
        SaveAdditionalFullDentureOversizeSurfaceMaxTrianglesOnTeeth,                    //493

        /// <summary>
        /// Setting 496 skips 494 and 495. A member inserted before this one without its own value
        /// would take 494, and a second would take 495. A third would collide with this member's
        /// 496.
        /// </summary>
        ProstheticBridgeBottomMillingDiameter = 496,                                    //496
        ProstheticBridgeBottomIntrusionDepth,                                           //497
        ProstheticBridgeBottomWallAngle,                                                //498

        AbutmentV2FilletingActive,                                                      //499
        AbutmentV2FilletingRadius,                                                      //500

        ProstheticBaseProductionBlankTransitionOffset,                                  //501

        ProstheticBridgeBottomGeneration,                                               //502

        LoadToothModelFromFilesMode,                                                    //503

        DenturePresetProductionBlankAlignmentMode,                  //504

        ProstheticProductionProcess,                                //505

        DefaultFreeformBrushStrengthForImplantPlanning,             //506
        DefaultFreeformBrushSizeForImplantPlanning,                 //507

        FreeformBrushStrengthForSinusCavity,                        //508
        FreeformBrushSizeForSinusCavity,                            //509

        FreeformBrushStrengthForMergedSurgicalGuide,                //510
        FreeformBrushSizeForMergedSurgicalGuide,                    //511

        ProstheticBaseMaxHeight,                                    //512

        ConnectorDesignEnabledMode,                                 //513

        AbutmentCutScrewChannelAlsoThroughSuperstructureMode,       //514
        AbutmentCutScrewChannelAlsoThroughSuperstructureOffset,     //515

        AbutmentV2AnatomyConstraint,                                //516
        AbutmentV2MinThicknessConstraint,                           //517

        /// <summary>
        /// After the Enabled flag at 518, the eight remaining members pair a maximum collapse edge
        /// length with a tolerance for each region. The regions come in the order base bottom, base
        /// top, pockets, teeth and bridges, giving 519 and 520, 521 and 522, 523 and 524, and 525
        /// and 526. Each tolerance is therefore one above its edge length.
        /// </summary>
        SaveToFileForProductionMeshReductionForFullDentureEnabled,  //518
        SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom,   //519
        SaveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom,                   //520
        SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop,      //521
        SaveToFileForProductionMeshReductionForFullDentureToleranceBaseTop,                      //522
        SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets,      //523
        SaveToFileForProductionMeshReductionForFullDentureTolerancePockets,                      //524
        SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges, //525
        SaveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges,                 //526

        /// <summary>
        /// The three triangle limits for saved parts take 527 to 529. The oversize surface triangle
        /// limits for base and teeth are separate, at 492 and 493.
        /// </summary>
        SavePartTriangleReductionMaxTrianglesOnTeethAndBridgesOfFullDenture,                     //527
        SavePartTriangleReductionMaxTrianglesOnBaseOfFullDenture,                                //528
        SavePartTriangleReductionMaxTrianglesOnMonoblock,                                        //529

        AbutmentV2ForceConstantConeAngleFlag,                                           //530
        AbutmentV2MaxShoulderHeightConstraint,                                          //531

        PartialFrameworkPartialCADStartMode,                                            //532
        ProstheticBridgeBottomBaseMillingDiameter,                                      //533

        OrthoReducedToothCutbackDistance,                                               //534

        VirtualPulpaProtectionZoneShrinkDepth,                                          //535

        /// <summary>
        /// The virtual preparation members take 536 to 549, but OrthoMoveableToothMode (538) and
        /// DistanceToAntagonistDynamic (539) sit between the first two shrink depths and the ortho
        /// plan shrink depths. After that, MinThicknessForRestoration (542 to 545) and Mode (546 to
        /// 549) each cover Crown, Veneer, OrthoPlanCrown and OrthoPlanVeneer in that order. Within
        /// those two sets, each Mode member is four above its MinThickness member.
        /// </summary>
        VirtualPreparationShrinkDepthForCrown,                                          //536
        VirtualPreparationShrinkDepthForVeneer,                                         //537
        OrthoMoveableToothMode,                                                         //538
        DistanceToAntagonistDynamic,                                                    //539
        VirtualPreparationShrinkDepthForOrthoPlanCrown,                                 //540
        VirtualPreparationShrinkDepthForOrthoPlanVeneer,                                //541
        VirtualPreparationMinThicknessForRestorationForCrown,                           //542
        VirtualPreparationMinThicknessForRestorationForVeneer,                          //543
        VirtualPreparationMinThicknessForRestorationForOrthoPlanCrown,                  //544
        VirtualPreparationMinThicknessForRestorationForOrthoPlanVeneer,                 //545
        VirtualPreparationModeForCrown,                                                 //546
        VirtualPreparationModeForVeneer,                                                //547
        VirtualPreparationModeForOrthoPlanCrown,                                        //548
        VirtualPreparationModeForOrthoPlanVeneer,                                       //549

        DuplicateDentureMode,                                                           //550

        AbutmentV2TopCPsExpertMode,                                                     //551

        /// <summary>
        /// The duplicate denture tooth generation and bottom members take 552 to 561, with the
        /// names containing BottomEx at 554 to 561. Two more BottomEx members, MinimalFlankHeight
        /// and LingualBottomSlope, come later at 600 and 601.
        /// </summary>
        DuplicateDentureToothGenerationMode,                                            //552
        DuplicateDentureToothBottomMode,                                                //553
        DuplicateDentureToothBottomExLength,                                            //554
        DuplicateDentureToothBottomExFilletRadius,                                      //555
        DuplicateDentureToothBottomExRoundingFactor,                                    //556
        DuplicateDentureToothBottomExTaperingAngle,                                     //557
        DuplicateDentureToothBottomExLingualReduction,                                  //558
        DuplicateDentureToothBottomExLingualCut,                                        //559
        DuplicateDentureToothBottomExTangent,                                           //560
        DuplicateDentureToothBottomExTangentCervical,                                   //561

        ProstheticBaseBottomGenerationAbutmentOffset,                                     //562
        ProstheticBaseBottomGenerationAbutmentMode,                                       //563

        /// <summary>
        /// The five CrownGen members take 564 to 568. CrownGenStyleRequestedSurfaceDetails shares
        /// the prefix but sits at 599.
        /// </summary>
        CrownGenStyleTransferStrength,                                                    //564
        CrownGenStyleType,                                                                //565
        CrownGenDistanceToAntagonist,                                                     //566
        CrownGenDistanceToNeighbor,                                                       //567
        CrownGenActivationMode,                                                           //568

        ProstheticToothPlacementPresetsUseByDefault,                //569

        AdaptProstheticBaseEnableImprovedToothPocketMarginSmoothing,       //570

        LoadSceneAllowCheckChangedProjectDisabled,                         //571
        LoadSceneAllowCheckChangedProjectForProstheticToothProjects,       //572

        FreeFormProstheticBaseFreeformMergeCallsRunOnProstheticBase,       //573

        FullDentureDisableOutputOfTeethInMergeParts,                       //574

        /// <summary>
        /// The four merge-to-monoblock members take 575 to 578. ProstheticMonoblockMode and its
        /// printing merge flag are at 379 and 380, and the monoblock triangle limit is at 529.
        /// </summary>
        ProstheticMergeToMonoblockAllowMergeToMonoblockConsiderMergedBridges,                   //575
        ProstheticMergeToMonoblockAllowMergeToMonoblockOnlyAdapted,                             //576
        ProstheticMergeToMonoblockAllowMergeToMonoblockOnlyAdaptedFitToothPocketsToUnadaptedBaseOnlyForBridgeDesigns,    //577
        ProstheticMergeToMonoblockAllowMergeToMonoblockAlwaysUseUnAdapted,                      //578

        ProstheticToothPlacementWarnIfCervicalBordersAreTooCloseToJawScanToEnforceThem,         //579

        AbutmentV2DesignLibraryDefault,                                                         //580
        
        VirtualGingivaMergeWithToothMode,                                                       //581
       
        DistanceToAntagonistForShrinkedDesigns,                                                 //582

        PreparationMarginRepairDragRadius,                                                      //583
        PreparationMarginRepairSnapDistance,                                                    //584
        PreparationMarginRepairMeshCuttingDistance,                                             //585
        PreparationMarginRepairSmoothGeometry,                                                  //586
        PreparationMarginRepairColorBarBounds,                                                  //587

        BiteSplintCurveDetectionPlaceTwoPointsInsteadOfCenterPointOfToothIsWiderThanThis,      //588
        BiteSplintCurveDetectionMode,                                                           //589
        BiteSplintCurveDetectionUpDownOffset,                                                   //590

        /// <summary>
        /// The five endo crown members take 591 to 595. EndoBottomBorder, which shares the Endo
        /// prefix, is 180.
        /// </summary>
        EndoCrownMaxHeight,                                                                     //591
        EndoCrownMinThicknessInsertionAngle,                                                    //592
        EndoCrownAlwaysAssureOcclusalSurfaceDistance,                                           //593
        EndoCrownAssureDistanceO,                                                               //594
        EndoCrownCoreMinThickness,                                                              //595

        NestingProductionMode,                                                                  //596
        NestingProductionModeAbutments,                                                         //597

        ProstheticCustomBridgeBottomIntrusionDepth,                                             //598

        CrownGenStyleRequestedSurfaceDetails,                                                   //599

        DuplicateDentureToothBottomExMinimalFlankHeight,                                        //600
        DuplicateDentureToothBottomExLingualBottomSlope,                                        //601

        /// <summary>
        /// Last member of the run that resumed at 496, at 602. The None member after it takes an
        /// existing value, so numbering continues past 602 only because GothicArchTracerMode is set
        /// explicitly.
        /// </summary>
        AbutmentCutScrewChannelAlsoThroughSuperstructureMinDiameter,                            //602
        /// <summary>
        /// An alias that takes UnknownParameter's 0; an implicit member placed after it would
        /// continue from 0 and take 1. Comparisons against None and against UnknownParameter are
        /// interchangeable. A switch, however, can't hold case labels for both, because the
        /// compiler rejects two labels with the same constant value.
        /// </summary>
        None = UnknownParameter,
        /// <summary>
        /// The explicit 603 continues right after the 602 above. Left implicit, this member would
        /// follow None and take 1, the value of Shrinking. The members from here to the end have no
        /// trailing value comments and take 603 to 624 in declaration order.
        /// </summary>
        GothicArchTracerMode = 603,
        OcclusalPlaneRegistrationMode,
        /// <summary>
        /// The block from GothicArchTracerMode to the end is in alphabetical order, so a new name
        /// inserted at its alphabetical place would renumber every member after it. For example, a
        /// name sorted just before this member would push OrthoGapMode from 605 to 606.
        /// </summary>
        OrthoGapMode,
        /// <summary>
        /// The fourteen ProstheticBasePlate members take 606 to 619 and repeat names of
        /// ProstheticBase parameters declared earlier. For example,
        /// ProstheticBaseBottomBlockOutAngle is 173 against ProstheticBasePlateBottomBlockOutAngle
        /// at 606, and ProstheticBaseThickness is 113 against ProstheticBasePlateThickness at 619.
        /// Those two differences, 433 and 506, show that no fixed offset links the sets.
        /// </summary>
        ProstheticBasePlateBottomBlockOutAngle,
        ProstheticBasePlateBottomBlockOutOffset,
        ProstheticBasePlateBottomGenerationAbutmentMode,
        ProstheticBasePlateBottomGenerationAbutmentOffset,
        ProstheticBasePlateBottomMaxAllowedUndercut,
        ProstheticBasePlateBottomMorphologicalClosureRadius,
        ProstheticBasePlateBottomOffsetToScanData,
        ProstheticBasePlateMaxHeight,
        ProstheticBasePlateMillingDiameter,
        ProstheticBasePlateMillingMachineAxes,
        ProstheticBasePlateMillingMode,
        ProstheticBasePlateMinThickness,
        ProstheticBasePlateMorphologicalClosureRadius,
        ProstheticBasePlateThickness,
        ProstheticBiteTemplateMode,
        SmileDesignOnlyMode,
        /// <summary>
        /// The three ToothAlignment members take 622, 623 and 624, after ProstheticBiteTemplateMode
        /// at 620 and SmileDesignOnlyMode at 621.
        /// </summary>
        ToothAlignmentAttachmentRestrictionMode,
        ToothAlignmentEngineProductType,
        /// <summary>
        /// Holds 624, the highest value in the type. A member appended after it takes 625 with no
        /// collision, since no explicit value anywhere exceeds 624. The trailing comma is legal C#
        /// and lets a new member go on the next line without editing this one.
        /// </summary>
        ToothAlignmentSimulateExtraction,
    }
    #endregion
}
