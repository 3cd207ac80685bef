/*
 * Extends the XY profile base with identity, metadata export, sort order, string import and
 * export, and WPF previews for bar profiles. Name returns _BarProfileOnLoad when it is set and
 * DisplayName otherwise, and the preview canvas carries the same field as its Tag. ExportToString
 * and LoadFromExportString round-trip a profile through an XML holder object, and loading succeeds
 * only if Initialize accepts the profile. GetProfilePreviewCanvas builds on
 * GetProfilePathForWPFRendering and returns null whenever that path is null. Subclasses override
 * LoadFinalize and the metadata writer to add their own steps.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using DentalBase;
using DentalConfig;
using DentalBase.mesh;
using DentalBase.extensions;

namespace EvreNor
{
    /// <summary>
    /// These attributes let XmlSerializer write and read these derived types wherever a BarProfile
    /// is declared, such as the holder's Profile during export and import.
    /// </summary>
    [XmlInclude(typeof(BarProfile))]
    [XmlInclude(typeof(BarProfileConfigurable))]
    [XmlInclude(typeof(BarProfileStandard))]
    [XmlInclude(typeof(BarProfilePlugin))]
    [Serializable]
    public class BarProfile : BarProfileFileXML.BarProfileXY
    {
        protected BarProfile() : base() { }
        public BarProfile(string DisplayName) : base(DisplayName) { }
        public BarProfile(BarProfileFileXML.BarProfileXY bpmxml) : base(bpmxml) { }

        /// <summary>
        /// Not serialized. When non-null it overrides Name and is used as the Tag of the preview
        /// canvas.
        /// </summary>
        [XmlIgnore]
        public string _BarProfileOnLoad = null;

        /// <summary>
        /// Writes string entries into the tooth part's mesh data. A null part does nothing. The
        /// class type and Name are always written, and the other two keys only under the conditions
        /// below.
        /// </summary>
        public virtual void WriteBarProfileDescriptorIntoAttachmentMeshMetaData(ToothPart tp)
        {
            if (tp == null)
                return;

            // ExternalTypeDescriptor falls back to the runtime type name, so this holds only when
            // a different descriptor was assigned.
            if (this.GetType().ToString() != this.ExternalTypeDescriptor)
                tp.SetMeshData_String("AttachmentProfileExternalTypeDescriptor", this.ExternalTypeDescriptor);

            // An Undefined profile type writes no key at all, so readers must handle its absence.
            if (this.ProfileType != BarProfileType.Undefined)
                tp.SetMeshData_String("AttachmentProfileType", this.ProfileType.ToString());

            tp.SetMeshData_String("AttachmentProfileClassType", this.GetType().ToString());
            tp.SetMeshData_String("AttachmentProfileName", this.Name);
        }

        public string Name
        {
            get
            {
                if (_BarProfileOnLoad != null)
                    return _BarProfileOnLoad;

                return this.DisplayName;
            }
        }

        //Used by plugin profiles which require features to be loaded upon loading the profile into the profile list
        public virtual void LoadFinalize() { }

        /// <summary>
        /// Sorts by DisplayIndex ascending, then by DisplayName, with null names placed first. For
        /// example, with equal indices, a name "B" against a null name returns 1.
        /// </summary>
        public static int CompareBarProfilesForDisplay(BarProfile bp1, BarProfile bp2)
        {
            if (bp1.DisplayIndex < bp2.DisplayIndex) return -1;
            if (bp1.DisplayIndex > bp2.DisplayIndex) return 1;
            if (bp1.DisplayName == null) { if (bp2.DisplayName == null) return 0; else return -1; }
            if (bp2.DisplayName == null) { return 1; }
            return bp1.DisplayName.CompareTo(bp2.DisplayName);
        }

        /// <summary>
        /// Works like CompareBarProfilesForDisplay but on an effective index. An explicit
        /// DisplayIndexBolt is used as is. Otherwise a specified DisplayIndex is shifted by 100,
        /// and an unspecified one is used raw. Example: bp1 with bolt index 5 against bp2 with
        /// specified DisplayIndex 3 compares 5 to 103 and returns -1.
        /// </summary>
        public static int CompareBarProfilesBoltForDisplay(BarProfile bp1, BarProfile bp2)
        {
            int _DisplayIndex1 = bp1.DisplayIndex;
            int _DisplayIndex2 = bp2.DisplayIndex;

            if (bp1.DisplayIndexBoltSpecified) _DisplayIndex1 = bp1.DisplayIndexBolt;
            else if (bp1.DisplayIndexSpecified) _DisplayIndex1 += 100;

            if (bp2.DisplayIndexBoltSpecified) _DisplayIndex2 = bp2.DisplayIndexBolt;
            else if (bp2.DisplayIndexSpecified) _DisplayIndex2 += 100;

            if (_DisplayIndex1 < _DisplayIndex2) return -1;
            if (_DisplayIndex1 > _DisplayIndex2) return 1;
            if (bp1.DisplayName == null) { if (bp2.DisplayName == null) return 0; else return -1; }
            if (bp2.DisplayName == null) { return 1; }
            return bp1.DisplayName.CompareTo(bp2.DisplayName);
        }

        // used as unique identifier for profiles
        [XmlIgnore]
        public string ExternalTypeDescriptor { get { return _ExternalTypeDescriptor == null ? GetType().ToString() : _ExternalTypeDescriptor; } set { _ExternalTypeDescriptor = value; } }
        /// <summary>
        /// Null means ExternalTypeDescriptor reports GetType().ToString(), so any assigned non-null
        /// value replaces the type name as the identifier.
        /// </summary>
        private string _ExternalTypeDescriptor = null;

        //exports and imports the BAR profiles
        public virtual String ExportToString()
        {
            try
            {
                // Wrapping the profile in a holder gives the serializer one fixed root type.
                // Subclasses are resolved through the XmlInclude attributes.
                BarProfileSerializationStringHolder holder = new BarProfileSerializationStringHolder();
                holder.Profile = this;
                XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof(BarProfileSerializationStringHolder));
                StringWriter tw = new StringWriter();
                serializer.Serialize(tw, holder);
                // Removes line breaks so the XML fits on one line. This also removes any line
                // breaks inside serialized text values.
                string returnString = tw.ToString().Replace("\n\r", "").Replace("\n", "").Replace("\r", "");
                tw.Dispose();
                return returnString;
            }
            catch (Exception e)
            {
                // A failure is reported, and the method then falls through to return null.
                ErrorReporting.HandleException(e, true);
            }
                return null;
        }

        /// <summary>
        /// Returns null when deserialization throws, including on a null string, or when Initialize
        /// rejects the profile. A holder whose Profile is null also yields null, without a message.
        /// </summary>
        public static BarProfile LoadFromExportString(String s)
        {
            try
            {
                XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof(BarProfileSerializationStringHolder));
                using (StringReader sr = new StringReader(s))
                {
                    // If the content is not a holder, this gives null, and the next line then
                    // throws inside the try. The caller receives null.
                    BarProfileSerializationStringHolder holder = serializer.Deserialize(sr) as BarProfileSerializationStringHolder;
                    sr.Dispose();
                    // A false result from Initialize shows a translated message before returning
                    // null.
                    if (holder.Profile != null && !holder.Profile.Initialize())
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["BarProfileNotAvailableInThisConfiguration"]);
                        return null;
                    }
                    return holder.Profile;
                }

            }
            catch (Exception)
            {
                // most likely because of a missing profile or a profile from a missing collection
            }
            return null;
        }

        //generates preview annotations of profile name and vest/ling indicators
        public System.Windows.FrameworkElement GetProfilePreviewCanvas()
        {
            System.Windows.Shapes.Path draggableItem = GetProfilePathForWPFRendering();

            // A profile without points has no preview.
            if (draggableItem == null) return null;

            // The caption uses DisplayName as the translation key, not Name, so a
            // _BarProfileOnLoad override does not change the caption.
            string barProfileCaption = ConfigBase.Translation[this.DisplayName];
            draggableItem.HorizontalAlignment = HorizontalAlignment.Center;

            // A fixed 100 by 100 canvas holds the shape, the name text and the optional side
            // labels.
            Canvas content = new Canvas();
            if (draggableItem != null)
            {
                draggableItem.ToolTip = barProfileCaption;
                content.Children.Add(draggableItem);
            }

            System.Windows.Controls.TextBlock itemInfoText = new System.Windows.Controls.TextBlock();
            itemInfoText.TextWrapping = TextWrapping.NoWrap;
            itemInfoText.TextTrimming = TextTrimming.CharacterEllipsis;
            itemInfoText.Text = barProfileCaption;
            itemInfoText.Foreground = new SolidColorBrush(Config.ColorParams.GetColorWPF("BarProfileName"));
            itemInfoText.ToolTip = barProfileCaption;
            // The width of 90 with ellipsis trimming keeps long names inside the 100-wide canvas.
            itemInfoText.Width = 90;
            itemInfoText.HorizontalAlignment = HorizontalAlignment.Stretch;
            itemInfoText.Height = 20;
            itemInfoText.Margin = new Thickness(5, 5, 5, 5);
            content.Children.Add(itemInfoText);

            // Both labels depend on the same setting. The vest label sits at the bottom left and
            // the ling label at the bottom right.
            if (Config.ApplicationSettings.BarProfileWindowShowVestLing)
            {
                System.Windows.Controls.TextBlock vestText = new System.Windows.Controls.TextBlock();
                vestText.Text = "<" + ConfigBase.Translation["vest"];
                vestText.Foreground = new SolidColorBrush(Colors.Blue);
                vestText.ToolTip = ConfigBase.Translation.StringFormat("BarLibrary.vest.ToolTip", barProfileCaption);
                // NaN makes the text block size itself to its text.
                vestText.Width = double.NaN;
                vestText.Height = 20;
                content.Children.Add(vestText);
                Canvas.SetBottom(vestText, 5);
                Canvas.SetLeft(vestText, 5);
            }

            if (Config.ApplicationSettings.BarProfileWindowShowVestLing)
            {
                System.Windows.Controls.TextBlock lingText = new System.Windows.Controls.TextBlock();
                lingText.Text = ConfigBase.Translation["ling"] + ">";
                lingText.Foreground = new SolidColorBrush(Colors.Cyan);
                lingText.ToolTip = ConfigBase.Translation.StringFormat("BarLibrary.ling.ToolTip", barProfileCaption);
                lingText.Width = double.NaN;
                lingText.Height = 20;
                content.Children.Add(lingText);
                Canvas.SetBottom(lingText, 5);
                Canvas.SetRight(lingText, 5);
            }

            content.Width = 100;
            content.Height = 100;
            // The Tag lets a consumer recover _BarProfileOnLoad from the canvas, and it may be
            // null.
            content.Tag = _BarProfileOnLoad;
            return content;
        }

        //method which generates a WPF path needed to draw the profile shape
        public System.Windows.Shapes.Path GetProfilePathForWPFRendering()
        {
            BarProfile _this = this;
            // Returns null for missing or empty points, which also keeps the indexing at Points[0]
            // below in range.
            if (_this.Points == null || _this.Points.Count == 0)
                return null;

            System.Windows.Shapes.Path barProfilePath = new System.Windows.Shapes.Path();
            barProfilePath.Stroke = new SolidColorBrush(Config.ColorParams.GetColorWPF("BarProfileStroke"));
            barProfilePath.Fill = new SolidColorBrush(Config.ColorParams.GetColorWPF("BarProfileFillDefault"));

            // Fill selection: NoTransferOutside or Not3d with Liftoff gives Type1, either of them
            // without Liftoff gives Type2, Liftoff alone gives Type3, and none of these flags
            // keeps Default.
            if ((CustomizationDisabledFlags & (int)BarProfileCustomizationDisabledFlags.NoTransferOutside) != 0 || (CustomizationDisabledFlags & (int)BarProfileCustomizationDisabledFlags.Not3d) != 0)
            {
                if ((CustomizationDisabledFlags & (int)BarProfileCustomizationDisabledFlags.Liftoff) != 0)
                    barProfilePath.Fill = new SolidColorBrush(Config.ColorParams.GetColorWPF("BarProfileFillType1"));
                else
                    barProfilePath.Fill = new SolidColorBrush(Config.ColorParams.GetColorWPF("BarProfileFillType2"));
            }
            else if ((CustomizationDisabledFlags & (int)BarProfileCustomizationDisabledFlags.Liftoff) != 0)
                barProfilePath.Fill = new SolidColorBrush(Config.ColorParams.GetColorWPF("BarProfileFillType3"));

            barProfilePath.StrokeThickness = 1;
            barProfilePath.HorizontalAlignment = HorizontalAlignment.Left;
            barProfilePath.VerticalAlignment = VerticalAlignment.Center;

            double minX = _this.Points[0].X, maxX = minX, minY = _this.Points[0].Y, maxY = minY;

            PathFigure pathFigure = new PathFigure();
            // The first point starts the figure, and each later point adds a straight segment to
            // it.
            pathFigure.StartPoint = new Point(_this.Points[0].X, _this.Points[0].Y);
            PathSegmentCollection pathSegments = new PathSegmentCollection();

            //generate lines for the path from profile points
            for (int i = 1; i < _this.Points.Count; i++)
            {
                LineSegment ls = new LineSegment();
                double x = _this.Points[i].X, y = _this.Points[i].Y;
                ls.Point = new Point(x, y);

                if (x < minX) minX = x;
                if (x > maxX) maxX = x;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;

                pathSegments.Add(ls);
            }
            pathFigure.Segments = pathSegments;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;

            barProfilePath.Data = pathGeometry;
            barProfilePath.Width = 100;
            barProfilePath.Height = 100;

            // Uniform stretch scales the geometry into the 100 by 100 box while keeping its aspect
            // ratio, so the units of the profile coordinates do not affect the preview size.
            barProfilePath.Stretch = Stretch.Uniform;
            barProfilePath.RenderTransform = new ScaleTransform(-1, -1); //profiles are inverted with X and Y
            // With the origin at the centre, the flip by -1 on both axes acts as a half turn in
            // place and does not move the path out of its box.
            barProfilePath.RenderTransformOrigin = new Point(0.5, 0.5);

            return barProfilePath;
        }
    }
}
