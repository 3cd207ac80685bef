/*
 * Flags set of axes to visualize, in which each member is a distinct power-of-two bit so several
 * can be combined with bitwise OR and tested with HasFlag. None, NONE and Disabled all equal 0,
 * ThimbleCrowns aliases HybridCrownBottom, and Anatomic is 1 + 2 + 4 = 7.
 */
using System;

namespace EvreNor;

[Serializable, Flags]
public enum AxisVisualizationType
{
    None = 0,

    /// <summary>
    /// Other names of None.
    /// </summary>
    NONE = None,

    Disabled = None,

    Mesial = 1,

    Buccal = 2,

    Occlusal = 4,

    Insertion = 8,

    InsertionPrimary = 16,

    Implant = 32,

    Overpress = 64,

    Telescope = 128,

    HybridCrownBottom = 256,

    ScrewChannel = 512,

    AngulatedScrewChannelRelativeToAbutmentTop = 1024,

    ImplantReferencePoints = 2048,

    ImplantSecondary = 4096,

    ImplantSuperstructures = 8192,

    OcclusalScanOrientation = 32768,

    AverageBridgeInsertion = 65536,

    InsertionProstheticBaseBottom = 131072,

    //Shortcut
    ThimbleCrowns = HybridCrownBottom,

    InsertionVirtualPreparationForCrown = 262144,

    InsertionVirtualPreparationForVeneer = 524288,

    Anatomic = Mesial + Buccal + Occlusal,

    /// <summary>
    /// All is built with + rather than |, which gives the same bits only because every summed
    /// member is a distinct bit. It also refers to members declared below it, and any new bit must
    /// be added here to be part of All.
    /// </summary>
    All = Anatomic + Insertion + InsertionPrimary + Implant + Overpress + Telescope + HybridCrownBottom + ScrewChannel + AngulatedScrewChannelRelativeToAbutmentTop + ImplantReferencePoints + ImplantSecondary + ImplantSuperstructures + OcclusalScanOrientation + AverageBridgeInsertion + InsertionProstheticBaseBottom + InsertionVirtualPreparationForCrown + InsertionVirtualPreparationForVeneer + Segmented + OrthoPlannedTooth + BarTop,
    Segmented = 1048576,
    OrthoPlannedTooth = 2097152,
    BarTop = 4194304,
}
