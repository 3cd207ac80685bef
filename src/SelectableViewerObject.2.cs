/*
 * Wraps a ViewerObject with a selection flag for list-style display, exposing its file name, ID,
 * display name, type name and stored file hash, and passing Visible and Opacity straight through
 * to the wrapped object. Only IsSelected raises PropertyChanged; the other properties are worked
 * out from SelectedObject on each read. Tooth parts and markup objects get their own name and type
 * text, while other objects fall back to their group name or runtime type name. The constructor
 * refreshes a tooth part's short name before NameForDisplay reads NameShort.
 */
using System;
using System.Linq;
using System.ComponentModel;
using DentalBaseDotNet;
using System.Diagnostics;

namespace EvreNor
{
    [Serializable]
    public class SelectableViewerObject : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers are not
        /// serialized with the wrapper.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public ViewerObject SelectedObject { get; set; }

        bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The event is raised on every assignment, even when the value does not change.
                _isSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
        public string FullFileName
        {
            get
            {
                if (SelectedObject != null)
                {
                    return SelectedObject.FileName;
                }
                return "";
            }
        }

        public int ID
        {
            get
            {
                if (SelectedObject != null)
                {
                    return SelectedObject.ViewerObjectID;
                }

                // -1 stands for "no wrapped object", since there is no ID to read.
                return -1;
            }
        }

        public string NameForDisplay
        {
            get
            {

                if (SelectedObject == null)
                {
                    // With a debugger attached, a null object throws so the case is noticed;
                    // otherwise a translated "unknown" name is returned.
                    if (Debugger.IsAttached)
                        throw new Exception("SelectedObject must not be null!");

                    return DentalConfig.ConfigBase.Translation["RegisterDicomProcessorBase.AdditionalObjectsToTransformSelectionWindow.ObjectName.Unknown"];
                }


                // Starts from the visibility group name, which is replaced for tooth parts by the
                // short name and for markups by the translated label plus the text in parentheses,
                // e.g. text "A1" gives the label followed by " (A1)".
                string name = SelectedObject.VisibilityGroupName;

                if (IsToothPart)
                {
                    name = (SelectedObject as ToothPart).NameShort;
                }
                else if (SelectedObject is DentalMarkupObject)
                {
                    name = DentalConfig.ConfigBase.Translation["Markups"] + " (" + (SelectedObject as DentalMarkupObject).Text + ")";
                }

                return name;
            }
        }
        public bool Visible
        {
            // Visible and Opacity read SelectedObject without a null check, so they need a wrapped
            // object.
            get { return SelectedObject.Visible; }
            set { SelectedObject.Visible = value; }
        }

        public double Opacity
        {
            get { return SelectedObject.Opacity; }
            set { SelectedObject.Opacity = value; }
        }

        public bool IsToothPart { get { return (SelectedObject != null) && (SelectedObject is ToothPart); } }

        public string ObjectTypeName
        {
            get
            {
                if (IsToothPart)
                {
                    return (SelectedObject as ToothPart).PartType.ToString();
                }
                else if (SelectedObject is DentalMarkupObject)
                {
                    return typeof(DentalMarkupObject).ToString();
                }
                else
                {
                    // With a debugger attached, any type other than a tooth part or markup throws,
                    // null included; without one, null gives the Undefined part type name and
                    // other types give their runtime type name.
                    if(Debugger.IsAttached)
                    {
                        throw new Exception("Unexpected object type found! Consider to handle this type properly!");
                    }
                    else if (SelectedObject == null)
                    {
                        return ToothPartType.Undefined.ToString();
                    }

                    return SelectedObject.GetType().ToString();
                }
            }
        }

        public string SHA256FileHash
        {
            get 
            {
                // Objects that are not tooth parts return an empty string.
                string SHA256 = string.Empty;
                if (IsToothPart)
                {
                    ToothPart tp = (SelectedObject as ToothPart);

                    // Tooth model part types keep their hash under a different mesh-data key than
                    // other loaded tooth parts.
                    if(ToothPartTypeCollection.ToothModelToothPartTypes.Contains(tp.PartType))
                    {
                        SHA256 = tp.GetMeshData_String("ToothModelFileHashSHA");
                    }
                    else
                    {
                        SHA256 = tp.GetMeshData_String("LoadToothPartFileHash");
                    }
                }    
                return SHA256; 
            }
        }

        public SelectableViewerObject(ViewerObject vo) : this(vo, false) { }
        public SelectableViewerObject(ViewerObject vo, bool checkedState)
        {
            SelectedObject = vo;

            // Sets the backing field directly, so construction raises no PropertyChanged.
            _isSelected = checkedState;

            if (IsToothPart)
            {
                (SelectedObject as ToothPart).UpdateShortName();
            }
        }

        public SelectableViewerObject Clone()
        {
            // The clone wraps the same ViewerObject, so visibility and opacity changes through
            // either wrapper affect both.
            var clone = new SelectableViewerObject(this.SelectedObject);
            // A fresh instance has no subscribers yet, so this assignment notifies no one.
            clone.IsSelected = this.IsSelected;
            return clone;
        }
    }
}
