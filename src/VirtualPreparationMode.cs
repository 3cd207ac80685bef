using System;

namespace EvreNor;


/// <summary>
/// These are bit flags meant to be combined. For example, IgnoreRestoration | IgnorePulp is 3.
/// </summary>
[Flags]
  public enum VirtualPreparationMode
  {
    /// <summary> Default. Compatible with ToothModelBuilder versions before 3.6 </summary>
    Undefined = 0,

    IgnoreRestoration = 1,
    IgnorePulp = 2,
    DoNotBlockOut = 4,
}
