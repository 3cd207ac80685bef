/*
 * Bar profile roles, each a distinct bit from 1 to 32; Standard is an alias of Bar.
 */
using System;

namespace EvreNor;

[Serializable]
//keep the following values
public enum BarProfileType
{
    Undefined = 0,
    Bar = 1,
    Retention = 2,
    Bolt = 4,
    Rider = 8,
    Attachment = 16,
    AttachmentToSubtract = 32,
    Standard = Bar,
}
