// Stand-in for the maker's DentalConfig assembly, delegate DentalConfig.OnContextMenuImmediatlyBeforeShowEvent (signature from src handlers and the Viewer stand-in that raises it).
using System.Windows.Forms;
using DentalBaseDotNet;

namespace DentalConfig;

public delegate void OnContextMenuImmediatlyBeforeShowEvent(Viewer viewer, ContextMenuStrip strip, ref bool cancel);
