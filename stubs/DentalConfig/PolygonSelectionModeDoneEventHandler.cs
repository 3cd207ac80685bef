// Stand-in for the maker's DentalConfig assembly, delegate DentalConfig.PolygonSelectionModeDoneEventHandler (signature from src handlers and the Viewer stand-in that raises it).
using System.Windows.Forms;
using DentalBaseDotNet;

namespace DentalConfig;

public delegate void PolygonSelectionModeDoneEventHandler(Viewer viewer, List<PolygonSelectionClick> clicks, bool cancelled);
