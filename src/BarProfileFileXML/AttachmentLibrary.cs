/*
 * Describes an attachment library read from XML: supplier data at library level and a list of
 * attachment file entries. Each entry holds a file name, a signature, a dock point, order data and
 * its own supplier details. An entry shows supplier information either as a tool tip or as a
 * separate window, taking the logo from the entry first and from its owning library second.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using DentalConfig;
using DentalConfig.General;
using DentalConfig.Data;
using DentalConfig.FileSystem;
using System.Windows;
using System.Windows.Controls;
using DentalConfig.Localization;
using DentalConfig.Diagnostics;
using Welnodor.Imaging;
using DentalConfig.CommonNative;
using DentalBaseDotNet;
using Welnodor.ModelData;
using BarProfileFileXML;


namespace BarProfileFileXML
{
    public class AttachmentLibraryEntry
    {
        /// <summary>
        /// Null while the signature has not been checked. IsSigned counts only true as signed.
        /// </summary>
        [NonSerialized, XmlIgnore] internal System.Nullable<bool> _SignatureValidationResult;

        public string Filename = "";
    public string Signature = "";
        /// <summary>
        /// Starts as NaN, so an entry whose XML has no DockPoint keeps NaN.
        /// </summary>
        public Vec3 DockPoint = Vec3.NaN;
        public string OrderInformation = "";

        public System.Nullable<int>  AllowScaling;

        public AttachmentLibraryEntry()
        {
        }

        [XmlIgnore]
        public bool IsSigned
        {
            get
            {
                return  _SignatureValidationResult == true;
            }
        }

        /// <summary>
        /// Back-reference used by GetLogo. It is not serialized, so it is null after reading unless
        /// assigned afterwards.
        /// </summary>
        [XmlIgnore] public AttachmentLibrary  AttachmentLibrary;
        public string SupplyName;
        [XmlIgnore] public System.Windows.Media.ImageSource SupplyLogo;
        public string SupplyDescription;

        private System.Windows.Window _toolTipWindow;
        private System.EventHandler  _toolTipWindowClosedHandler;


        /// <summary>
        /// Returns false only when supplier info is switched off. Otherwise any earlier window is
        /// closed and true is returned, even when the entry has no logo, name or description and no
        /// window opens. A handler stored by SetOnToolTipWindowClosed is attached to each new
        /// window. The nullable signature result is passed as is, while GetToolTip passes only
        /// IsSigned.
        /// </summary>
        public bool ShowToolTipIfRequired(System.Windows.Window parentWindow, int closeDelay_ms, bool allowUserToCloseTootlTip)
        {
            if (!ApplicationSettings.ShowSupplierInfoInfo)
            {
                return false;
            }
            if (_toolTipWindow != null)
            {
                _toolTipWindow.Close();
            }
            
            System.Windows.Media.ImageSource logo = GetLogo();

            if (logo != null  ||  SupplyName != null  ||  SupplyDescription != null)
            {
                _toolTipWindow = DentalConfig.SupplierInfo.Show(parentWindow, allowUserToCloseTootlTip, closeDelay_ms, logo, SupplyName, ConfigBase.Translation[SupplyDescription], this . _SignatureValidationResult);
                if (_toolTipWindowClosedHandler != null)
                {
                    _toolTipWindow.Closed += _toolTipWindowClosedHandler;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the handler from the current window to the new one, and remembers it for windows
        /// opened later; null removes it.
        /// </summary>
        public void SetOnToolTipWindowClosed(EventHandler closedHandler)
        {
            if (_toolTipWindow != null)
            {
                if (_toolTipWindowClosedHandler != null)
                {
                    _toolTipWindow.Closed -= _toolTipWindowClosedHandler;
                }
                if (closedHandler != null)
                {
                    _toolTipWindow.Closed += closedHandler;
                }
            }
            _toolTipWindowClosedHandler = closedHandler;
        }

        public ToolTip GetToolTip()
        {
            if (!ApplicationSettings.ShowSupplierInfoInfo)
            {
                return null;
            }

            System.Windows.Media.ImageSource logo = GetLogo();
            if (logo != null  ||  SupplyName != null  ||  SupplyDescription != null)
            {
                return DentalConfig.SupplierInfo.GetAsToolTip(logo, SupplyName, ConfigBase.Translation[SupplyDescription],IsSigned);
            }
            return null;
        }

        /// <summary>
        /// Returns the entry's logo first, then the library's logo, and null when neither is set.
        /// </summary>
        private System.Windows.Media.ImageSource GetLogo()
        {
            if (SupplyLogo != null)
            {
                return SupplyLogo;
            }
            if (AttachmentLibrary != null)
            {
                return AttachmentLibrary.SupplierLogo;
            }
            return null;
        }
    }
    [XmlRoot]
    public class AttachmentLibrary
    {
        /// <summary>
        /// Each entry is a repeated AttachmentFile element directly under the root.
        /// </summary>
        [XmlElement("AttachmentFile")] public List<AttachmentLibraryEntry> Entries = new List<AttachmentLibraryEntry>();
    public string SupplierName;
        [XmlIgnore] public System.Windows.Media.ImageSource SupplierLogo;
        public string CopyrightInformation;
        public string OrderInformation;
        public string UserMessage;
        /// <summary>
        /// Not serialized, so it stays null after reading unless assigned.
        /// </summary>
        [NonSerialized, XmlIgnore] public Dictionary<string, AttachmentLibraryEntry> EntriesDictionary;
        public System.Nullable<int>  AllowScaling;
    }
}
