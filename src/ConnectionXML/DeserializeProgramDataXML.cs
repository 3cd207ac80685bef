/*
 * Enums for the XML connection: InfoType marks initial versus update data, ResultType lists
 * outcome codes with OK as 0, and ChangeType marks add-or-update versus remove.
 */
using System.Numerics;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;

namespace ConnectionXML;

public enum InfoType
{
    Initial,
    Update
}

public enum ResultType
{
    OK,
    InvalidXML,
    InvalidToothNumber,
    InvalidMatrix,
    InvalidCoordinateSystem,
    LibraryEntryNotFound,
    TooLateToChange,
    NoProjectLoaded,
    UnknownError
}

// ReSharper disable once InconsistentNaming
// ReSharper disable once EnumUnderlyingTypeIsInt
public enum ChangeType
{
    AddOrUpdate,
    Remove
}
