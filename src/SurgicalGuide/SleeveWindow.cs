/*
 * Holds a sleeve window as an optional extrusion direction plus a closed contour of points,
 * raising PropertyChanged when either property is replaced. Each property has a companion
 * "Specified" flag so XmlSerializer writes the element only when there is data. Deep copies are
 * delegated to CloneDeepByReflection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using welnodor;
using DentalBaseDotNet;
using DentalConfig.GenericLibrary;
using DentalConfig.GenericLibrary.Validation;
using DentalConfig.TypeExtensions;
using EvreNor.LibraryServices;
using EvreNor.LibraryServices.Validation;

namespace EvreNor.SurgicalGuide
{
	[Serializable]
	[GenerateXmlSerializerInclude]
	public class SleeveWindow : INotifyPropertyChanged, ICloneableDeep, IEvaluateClassMembersByGenericInfoSignature
	{
        #region Properties
        #region XmlField
        private Vec3? _extrusionDirection;

        /// <summary>
        /// XmlSerializer treats a public bool named &lt;Property&gt;Specified as the switch for
        /// emitting that property, so a null direction produces no element.
        /// </summary>
        [XmlIgnore]
        public bool ExtrusionDirectionSpecified => ExtrusionDirection.HasValue;
        #endregion

        [Direction]
        [IncludeInGenericSignature(IncludeInGenericSignatureAttribute.Includes.Orientation | IncludeInGenericSignatureAttribute.Includes.Dimension | IncludeInGenericSignatureAttribute.Includes.Other)]
        [Requirements(isSetByLibraryManager: true)]
		public Vec3? ExtrusionDirection
        {
			get => _extrusionDirection;
			// Skips the event when the new value equals the current one, so assigning the same
			// direction twice raises PropertyChanged once.
			set
            {
                if (_extrusionDirection == value)
                    return;

                _extrusionDirection = value;

                OnPropertyChanged(nameof(ExtrusionDirection));
            }
        }

        #region XmlField
        [XmlIgnore] 
        private ObservableCollection<Vec3> _closedContour = new ObservableCollection<Vec3>();

        /// <summary>
        /// False for both a null and an empty collection, so an empty contour is left out of the
        /// XML.
        /// </summary>
        [XmlIgnore]
        public bool ClosedContourSpecified => ClosedContour != null && ClosedContour.Count > 0;
        #endregion

        [XmlArrayItem("Points")] 
        [CollectionMinCount(3)]
        [PointCollection]
        [IncludeInGenericSignature(IncludeInGenericSignatureAttribute.Includes.Orientation | IncludeInGenericSignatureAttribute.Includes.Dimension | IncludeInGenericSignatureAttribute.Includes.Other)]
        [Requirements(isSetByLibraryManager: true)]
        public ObservableCollection<Vec3> ClosedContour
        {
            get => _closedContour;
            // The check is by reference: adding or removing points inside the existing collection
            // does not raise PropertyChanged here, only replacing the whole collection does.
            set
            {
                if (_closedContour == value)
                    return;

                _closedContour = value;

                OnPropertyChanged(nameof(ClosedContour));
            }
        }

        #endregion

        /// <summary>
        /// Marking the event's backing field NonSerialized keeps subscribers out of binary
        /// serialization of this [Serializable] type.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Passes the optional cache straight through to CloneDeepByReflection.
        /// </summary>
        public object CloneDeep(ReflectionCache rcache = null)
        {
            return this.CloneDeepByReflection(rcache);
        }
	}
}
