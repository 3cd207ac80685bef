// Stand-in for the maker's DentalConfig assembly, delegate DentalConfig.OnViewerInitializationStateChangedEventHandler (signature from src handlers and the Viewer stand-in that raises it).
using System.Windows.Forms;
using DentalBaseDotNet;

namespace DentalConfig;

public delegate void OnViewerInitializationStateChangedEventHandler(Viewer viewer, OnViewerInitializationState stateChange);
