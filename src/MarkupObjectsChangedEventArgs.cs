using System;
using System.Linq;

namespace EvreNor
{
    /// <summary>
    /// Event data raised when a markup object changes; ChangeType says whether the object was
    /// changed in place or removed from the document.
    /// </summary>
    public class MarkupObjectsChangedEventArgs : System.EventArgs
    {  //this class does not extend the WPF EventArgs since we dont need WPF dependency and both are nearly the same
        public DentalMarkupObjectChangeType ChangeType;
        /// <summary>
        /// The changed markup object. Be careful! It can be still referenced in DentalDocument - then only its Changed state was changed.
        /// It also can be set to none if it was removed from the document.
        /// </summary>
        public DentalMarkupObject ChangedDentalMarkupObject;
    }
}
