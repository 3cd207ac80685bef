/*
 * Describes one attachment library entry as an object graph that XmlSerializer fills from a
 * LibraryEntry document, and turns its parts into runtime objects. Keyword and FullDirectoryName
 * are ignored by the serializer, yet localized text, full image paths and file-based meshes read
 * them, so they have to be assigned after loading. Placement's Move and Rotate axis sets become
 * FreeformSettings for moving and rotating the attachment. Each component's mesh description
 * becomes a MeshProvider through GetMeshProvider, which receives the entry and an
 * IParameterProvider. Transform elements build matrices on demand by summing their terms against
 * current parameter values and looking up control points by id, and GetDependencies reports which
 * names a transform reads.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.RenderEffectSettings;
using GalaSoft.MvvmLight.Messaging;
using ModelAttachmentsDotNet;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EvreNor
{
    /// <summary>
    /// The root element name and namespace apply to the whole entry; nested elements without a
    /// Namespace of their own share it, while Component's material and render effect elements
    /// declare separate namespaces.
    /// </summary>
    [XmlRoot(ElementName = "LibraryEntry", Namespace = "http://welnodor.com/model/attachment")]
    [System.Serializable()]
    public class ModelAttachmentLibraryEntry : IModelBuilderLibraryEntry
    {
        /// <summary>
        /// Values are not explicit, so declaration order gives None=0, X=1, Y=2, XY=3, Z=4, XZ=5,
        /// YZ=6, XYZ=7, making each name the bitwise OR of its single axes. AxisVector, Scaling and
        /// Translation test bits with &amp;, so reordering or inserting members breaks them.
        /// Example: XZ is 5, so Axis &amp; X and Axis &amp; Z are nonzero while Axis &amp; Y is 0.
        /// </summary>
        public enum AxisType
        {
            None,
            X,
            Y,
            XY,
            Z,
            XZ,
            YZ,
            XYZ,
        }

        /// <summary>
        /// Any means the jaw is not fixed; Alignment resolves it from the provider's initial jaw,
        /// and there None behaves like Lower because only Upper compares true.
        /// </summary>
        public enum JawType
        {
            None,
            Upper,
            Lower,
            Any,
        }

        /// <summary>
        /// The three localized lists are read back through the XmlIgnore string properties below,
        /// which pass Keyword to GetLocalization.
        /// </summary>
        [XmlElement(ElementName = "DisplayInformation")]
        public ModelLibraryLocalizedString[] DisplayInformationList;

        [XmlElement(ElementName = "AttachmentDescription")]
        public ModelLibraryLocalizedString[] AttachmentDescriptionList;

        [XmlElement(ElementName = "GroupName")]
        public ModelLibraryLocalizedString[] GroupNameList;

        [XmlElement(ElementName = "AttachmentPreviewFileName")]
        public string AttachmentPreviewFileName;

        /// <summary>
        /// DefaultValue 0 lets the serializer omit the element when the value is 0, and a missing
        /// element leaves the field at 0.
        /// </summary>
        [XmlElement(ElementName = "GroupSortPriority")]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int GroupSortPriority;

        [XmlElement(ElementName = "SupplierLogoFileName")]
        public string SupplierLogoFileName;
                                                          
        /// <summary>
        /// Supplier, DRMKeyword, Placement and Peer carry no XmlElement attribute, so their element
        /// names are simply the field names.
        /// </summary>
        public string Supplier;

        // *comment Directory in which the LibraryEntry.xml file lives
        [XmlIgnore]
        public string FullDirectoryName;

        // *comment DRM keyword for this attachment
        public string DRMKeyword;

        /// <summary>
        /// Entry-level control points, each with an id, a type, optional location and direction,
        /// and transforms of its own.
        /// </summary>
        [XmlElement(ElementName = "ControlPoint")]
        public ControlPoint[] ControlPoints;


        /// <summary>
        /// When Placement is absent, both restriction methods behave as if Move and Rotate were
        /// XYZ.
        /// </summary>
        public PlacementType Placement;

        /// <summary>
        /// Peer is deserialized with the same PlacementType shape as Placement.
        /// </summary>
        public PlacementType Peer;


        /// <summary>
        /// Each component pairs one mesh description with materials, control points, transforms,
        /// jaw settings and intersection rules.
        /// </summary>
        [XmlElement(ElementName = "Component")]
        public Component[] Components;


        /// <summary>
        /// At entry level these elements are named IntersectionTestOverride, whereas inside a
        /// Component the same type is read from IntersectionTests elements.
        /// </summary>
        [XmlElement(ElementName = "IntersectionTestOverride")]
        public IntersectionTestOverride[] IntersectionTestOverrides;


        [XmlElement(ElementName = "Parameter")]
        public Parameter[] Parameters;
                
        /// <summary>
        /// ToString reads this property; a null or empty result there falls back to Keyword.
        /// </summary>
        [XmlIgnore]
        public string DisplayInformation
        {
            get
            {
                return DisplayInformationList.GetLocalization(Keyword);
            }
        }

        [XmlIgnore]
        public string AttachmentDescription
        {
            get
            {
                // A missing element leaves the list null, so null is returned instead of calling
                // GetLocalization; GroupName below follows the same rule.
                if (AttachmentDescriptionList == null)
                {
                    return null;
                }

                return AttachmentDescriptionList.GetLocalization(Keyword);
            }
        }

        [XmlIgnore]
        public string GroupName
        {
            get
            {
                if (GroupNameList == null)
                {
                    return null;
                }

                return GroupNameList.GetLocalization(Keyword);
            }
        }

        /// <summary>
        /// Read-only alias of GroupSortPriority, so it is 0 whenever the XML omits the element.
        /// </summary>
        [XmlIgnore]
        public int GroupPriority
        {
            get
            {
                return GroupSortPriority;
            }
        }


        // *comment Property holding the supplier logo full path
        [XmlIgnore]
        public string SupplierLogoFullPath
        {
            get
            {
                if (SupplierLogoFileName == null)
                {
                    return null;
                }

                // Joins with a single backslash and does not check for a trailing separator.
                // Example: directory Lib\A and file logo.png give Lib\A\logo.png. If
                // FullDirectoryName is null, string concatenation treats it as empty and the
                // result is \logo.png.
                return FullDirectoryName + "\\" + SupplierLogoFileName;
            }
        }

        // *comment Property holding the full path of the preview image
        [XmlIgnore]
        public string AttachmentPreviewFullPath
        {
            get
            {
                if (AttachmentPreviewFileName == null)
                {
                    return null;
                }

                // Uses the same joining rule as SupplierLogoFullPath, relative to the directory of
                // the entry.
                return FullDirectoryName + "\\" + AttachmentPreviewFileName;
            }
        }

        // *comment Property that holds a unique id for the attachment
        [XmlIgnore]
        public string Keyword
        {
            // Not serialized, so it stays null until assigned after loading; DisplayInformation,
            // AttachmentDescription and GroupName all pass it to GetLocalization.
            get; 
            set;
        }

        // *comment Function that returns the DisplayInformation if present and else the Keyword
        public override string ToString()
        {
            // IsNullOrEmpty also rejects an empty localized string, so an empty translation still
            // shows the Keyword.
            if (!String.IsNullOrEmpty(DisplayInformation))
            {
                return DisplayInformation;
            }
            return Keyword;
        }

        // *comment Construct a FreeformSettings instance expressing the freeform rules for the center point
        public FreeformSettings GetTranslationRestriction()
        {
            FreeformSettings fs = FreeformSettings.GetDefaultSettings(); // *comment Initial settings, will not be fully used as is
            // Line is the starting type and only the None case replaces it, with DisableFreeform.
            // Single-axis, planar and free cases therefore all keep Line and differ only in
            // DirectionType and Direction.
            fs.type = FreeformType.Line;

            // A null Placement falls through to XYZ. One axis yields a Global direction along that
            // axis, and two axes yield Perpendicular with the remaining axis as Direction.
            // Example: Move=XZ selects Perpendicular with AxisY, the axis missing from X and Z.
            switch (Placement?.Move ?? AxisType.XYZ)
            {
                case AxisType.None:
                    fs.type = FreeformType.DisableFreeform;
                    break;
                case AxisType.X:
                    fs.DirectionType = FreeformDirectionType.Global;
                    fs.Direction = Vec3.AxisX;
                    break;
                case AxisType.Y:
                    fs.DirectionType = FreeformDirectionType.Global;
                    fs.Direction = Vec3.AxisY;
                    break;
                case AxisType.Z:
                    fs.DirectionType = FreeformDirectionType.Global;
                    fs.Direction = Vec3.AxisZ;
                    break;
                case AxisType.XY:
                    fs.DirectionType = FreeformDirectionType.Perpendicular;
                    fs.Direction = Vec3.AxisZ;
                    break;
                case AxisType.XZ:
                    fs.DirectionType = FreeformDirectionType.Perpendicular;
                    fs.Direction = Vec3.AxisY;
                    break;
                case AxisType.YZ:
                    fs.DirectionType = FreeformDirectionType.Perpendicular;
                    fs.Direction = Vec3.AxisX;
                    break;
                case AxisType.XYZ:
                    // Direction is not set here, so it keeps whatever GetDefaultSettings supplied.
                    fs.DirectionType = FreeformDirectionType.Free;
                    break;
            }
            return fs;
        }

        /// <summary>
        /// Maps Placement.Rotate to FreeformSettings of type Plane that name the rotation axis. A
        /// two-axis value is treated like its missing axis, which is the normal of the plane those
        /// two axes span.
        /// </summary>
        public FreeformSettings GetRotationRestriction()
        {
            FreeformSettings fs = FreeformSettings.GetDefaultSettings(); // *comment Initial settings, will not be fully used as is
            fs.type = FreeformType.Plane;

            // Example: Rotate=YZ shares the X case and Rotate=XY shares the Z case, so a rotation
            // confined to a plane uses the axis normal to it. A null Placement acts as XYZ and
            // gives a Free direction type.
            switch (Placement?.Rotate ?? AxisType.XYZ)
            {
                case AxisType.None:
                    fs.type = FreeformType.DisableFreeform;
                    break;
                case AxisType.X:
                case AxisType.YZ:
                    fs.DirectionType = FreeformDirectionType.Global;
                    fs.Direction = Vec3.AxisX;
                    break;
                case AxisType.Y:
                case AxisType.XZ:
                    fs.DirectionType = FreeformDirectionType.Global;
                    fs.Direction = Vec3.AxisY;
                    break;
                case AxisType.XY:
                case AxisType.Z:
                    fs.DirectionType = FreeformDirectionType.Global;
                    fs.Direction = Vec3.AxisZ;
                    break;
                case AxisType.XYZ:
                    fs.DirectionType = FreeformDirectionType.Free;
                    break;
            }
            return fs;
        }

        /// <summary>
        /// A named point read from XML. Radius is 1 when the attribute is absent. Location and
        /// Direction are nullable, so a missing element stays null rather than becoming a zero
        /// vector.
        /// </summary>
        [System.Serializable()]
        public class ControlPoint
        {
            public enum ControlPointType
            {
                Global,
                Local,
                Project,
                ProjectXY,
                ProjectDirection,
                ProjectPerimeter,
            }

            [XmlAttribute]
            public string Id;
            [XmlAttribute("Type")]
            public ControlPointType Type;
            [XmlAttribute]
            public string Color;
            [XmlAttribute]
            public string ArrowColor;
            [XmlAttribute]
            public double Radius = 1;
            public Nullable<Vec3> Location;
            public Nullable<Vec3> Direction;

            /// <summary>
            /// Several XmlElement attributes on one array let the serializer read a mixed sequence
            /// of transform elements in document order, creating the subclass named by each
            /// element; the same pattern recurs on every Transforms array below.
            /// </summary>
            [XmlElement(typeof(Rotation), ElementName = "Rotation")]
            [XmlElement(typeof(Scaling), ElementName = "Scaling")]
            [XmlElement(typeof(Translation), ElementName = "Translation")]
            [XmlElement(typeof(Orientation), ElementName = "Orientation")]
            [XmlElement(typeof(Alignment), ElementName = "Alignment")]
            public AffineTransform[] Transforms;
        }
       
        /// <summary>
        /// Base of all transform elements. Subclasses turn the summed term value, control points or
        /// the bottom plane into a Matrix4 through GetMatrix, and GetDependencies tells callers
        /// which names that matrix reads.
        /// </summary>
        [System.Serializable()]
        public abstract class AffineTransform : IAffineTransform
        {
            /// <summary>
            /// GetValue sums the terms in order; ParameterRef elements read a named parameter and
            /// Const elements a literal number.
            /// </summary>
            [XmlElement(typeof(ParameterReference), ElementName = "ParameterRef")]
            [XmlElement(typeof(Constant), ElementName = "Const")]
            public Term[] terms;

            /// <summary>
            /// DefaultValue XYZ matches the initializer, so the serializer omits the attribute when
            /// it is XYZ and an absent attribute keeps XYZ.
            /// </summary>
            [XmlAttribute]
            [DefaultValueAttribute(AxisType.XYZ)]
            public AxisType Axis = AxisType.XYZ; // *comment To which axis the transform applies

            protected AffineTransform() { }

            public abstract Matrix4 GetMatrix(IParameterProvider param);

            protected Vec3 AxisVector
            {
                get
                {
                    // Turns the Axis bits into a 0 or 1 per component and does not normalize; e.g.
                    // Axis=XZ (5) gives (1,0,1) and XYZ gives (1,1,1).
                    return new Vec3((Axis & AxisType.X) != 0 ? 1.0 : 0.0, (Axis & AxisType.Y) != 0 ? 1.0 : 0.0, (Axis & AxisType.Z) != 0 ? 1.0 : 0.0);
                }
            }

            #region Term Type

            /// <summary>
            /// Each term yields one number for GetValue and, optionally, the parameter name it
            /// depends on.
            /// </summary>
            public abstract class Term
            {
                protected Term() { }
                public abstract double Evaluate(IParameterProvider paramp);
                public abstract string GetDependency();
            }

            public class ParameterReference : Term
            {
                [XmlAttribute]
                public double Coefficient = 1.0;
                [XmlText]
                public string Name;

                public override double Evaluate(IParameterProvider param)
                {
                    // Coefficient defaults to 1, so a bare ParameterRef yields the parameter
                    // itself; e.g. Coefficient 0.5 on a parameter value of 4 gives 2.
                    return param.GetParameter(Name) * Coefficient;
                }

                public override string GetDependency()
                {
                    return Name;
                }
            }

            public class Constant : Term
            {
                private double constval;

                public Constant() { }
                
                public Constant(double c)
                {
                    constval = c;
                }

                [XmlText]
                public String Value
                {
                    get
                    {
                        return constval.ToString(CultureInfo.InvariantCulture);
                    }
                    set
                    {
                        constval = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                }

                public override double Evaluate(IParameterProvider param)
                {
                    return constval;
                }

                /// <summary>
                /// A constant reads no parameter, and the null return makes GetDependencies skip
                /// it.
                /// </summary>
                public override string GetDependency()
                {
                    return null;
                }
            }

            #endregion
            /// <summary>
            /// Collects the parameter names of all ParameterRef terms in term order. Duplicates are
            /// kept, and a transform without terms returns an empty list rather than null.
            /// Translation extends this list, while Orientation replaces it.
            /// </summary>
            public virtual List<string> GetDependencies()
            {
                List<string> list = new List<string>();
                if (terms == null)
                {
                    return list;
                }
                foreach (var term in terms)
                {
                    string dep = term.GetDependency();
                    if (dep != null)
                    {
                        list.Add(dep);
                    }
                }
                return list;

            }

            /// <summary>
            /// Sums every term, so with no terms the value is 0. Example: a ParameterRef with
            /// Coefficient 2 on a parameter of 3, plus a Const of 1.5, gives 7.5.
            /// </summary>
            protected double GetValue(IParameterProvider param)
            {
                double Value = 0;
                if (terms != null)
                {
                    foreach (var term in terms)
                    {
                        Value += term.Evaluate(param);
                    }
                }
                return Value;
            }
        }

        /// <summary>
        /// Rotates by the summed term value about AxisVector, through the pivot point given by
        /// PivotX, PivotY and PivotZ.
        /// </summary>
        [System.Serializable()]
        public class Rotation : AffineTransform
        {
            [XmlAttribute]
            public double PivotX = 0;
            [XmlAttribute]
            public double PivotY = 0;
            [XmlAttribute]
            public double PivotZ = 0;

            public override Matrix4 GetMatrix(IParameterProvider param)
            {
                double Angle = GetValue(param);
                // The value is read in degrees and converted to radians for Matrix4.Rotation; e.g.
                // 90 becomes about 1.5708.
                return Matrix4.Rotation(AxisVector, Angle * (Math.PI / 180.0), new Vec3(PivotX, PivotY, PivotZ));
            }
        }

        [System.Serializable()]
        public class Scaling : AffineTransform
        {
            [XmlAttribute]
            public double PivotX = 0;
            [XmlAttribute]
            public double PivotY = 0;
            [XmlAttribute]
            public double PivotZ = 0;

            public override Matrix4 GetMatrix(IParameterProvider param)
            {
                double scale = GetValue(param);
                // Only axes present in Axis get the summed value, and the others keep factor 1.
                // Example: Axis=XY with a value of 2 gives factors (2,2,1) about the pivot.
                // Without terms the value is 0, so the selected axes get factor 0.
                return Matrix4.Scaling(new Vec3((Axis & AxisType.X) != 0 ? scale : 1.0, (Axis & AxisType.Y) != 0 ? scale : 1.0, (Axis & AxisType.Z) != 0 ? scale : 1.0), new Vec3(PivotX, PivotY, PivotZ));
            }
        }

        /// <summary>
        /// Moves along a direction by the summed term value, optionally offset by the location of a
        /// control point. Ref and DirRef are control point ids, not parameter names.
        /// </summary>
        [System.Serializable()]
        public class Translation : AffineTransform
        {
            [XmlAttribute]
            public string Ref;
            [XmlAttribute]
            public string DirRef;
            

            public override Matrix4 GetMatrix(IParameterProvider param)
            {
                // Without DirRef, or when that id is not found, the base direction is (1,1,1).
                // After masking and normalizing, this spreads the distance evenly over the
                // selected axes.
                Vec3 dir = new Vec3(1, 1, 1);
                if (DirRef != null)
                {
                    IControlPoint dirref = param.GetControlPoint(DirRef);
                    if(dirref != null)
                    {
                        dir = dirref.Direction;
                    }                    
                }

                // Components outside Axis are zeroed before normalizing, so the distance is
                // measured only along the allowed axes.
                if ((Axis & AxisType.X) == 0)
                {
                    dir.x = 0;
                }
                if ((Axis & AxisType.Y) == 0)
                {
                    dir.y = 0;
                }
                if ((Axis & AxisType.Z) == 0)
                {
                    dir.z = 0;
                }
                // Example: Axis=XY, no DirRef and a value of 2 give (1,1,0), normalized to about
                // (0.707,0.707,0) and scaled to about (1.414,1.414,0).
                dir.Normalize();
                dir *= GetValue(param);
                // With Ref, the control point's location is added and the same mask is applied
                // again, so the location's components on excluded axes are dropped as well. An
                // unknown Ref adds nothing but the mask still runs.
                if (Ref != null)
                {
                    IControlPoint cp = param.GetControlPoint(Ref);
                    if(cp != null)
                    {
                        dir += cp.Location;
                    }

                    if ((Axis & AxisType.X) == 0)
                    {
                        dir.x = 0;
                    }
                    if ((Axis & AxisType.Y) == 0)
                    {
                        dir.y = 0;
                    }
                    if ((Axis & AxisType.Z) == 0)
                    {
                        dir.z = 0;
                    }
                }
                return Matrix4.Translation(dir);
            }

            /// <summary>
            /// Appends the control point ids Ref and DirRef after the term parameter names, so the
            /// returned list mixes both kinds of name.
            /// </summary>
            public override List<string> GetDependencies()
            {
                List<string> list = base.GetDependencies();
                if (Ref != null)
                {
                    list.Add(Ref);
                }
                if (DirRef != null)
                {
                    list.Add(DirRef);
                }
                return list;
            }
        }

        /// <summary>
        /// Builds a rotation from AxisVector and a target direction, passed to Matrix4.Rotation
        /// with a zero pivot. The summed terms are never read here.
        /// </summary>
        [System.Serializable()]
        public class Orientation : AffineTransform
        {
            [XmlAttribute]
            public AxisType AroundAxis = AxisType.XYZ;
            [XmlAttribute]
            public string Pivot;
            [XmlAttribute]
            public string Ref;
            [XmlAttribute]
            public string Towards;

            public override Matrix4 GetMatrix(IParameterProvider param)
            {
                Vec3 dir;
                // Ref takes precedence, and Pivot and Towards are read only when Ref is null. Any
                // control point that is not found yields the identity matrix, so the transform
                // then has no effect.
                if (Ref != null)
                {
                    IControlPoint refp = param.GetControlPoint(Ref);
                    if (refp == null)
                    {
                        return Matrix4.Identity;
                    }
                    dir = refp.Direction;
                }
                else
                {
                    IControlPoint pivot = param.GetControlPoint(Pivot);
                    IControlPoint towards = param.GetControlPoint(Towards);
                    if (pivot == null || towards == null)
                    {
                        return Matrix4.Identity;
                    }
                    // The direction points from Pivot to Towards; e.g. a pivot at (0,0,0) and a
                    // target at (0,3,4) give (0,3,4).
                    dir = towards.Location - pivot.Location;
                }

                // The target direction is brought into the placement's local frame with the
                // inverse placement matrix, applied as a direction through MultDirMatrix.
                Matrix4 placement = param.GetPlacementMatrix();
                placement = placement.Inverse();

                dir = placement.MultDirMatrix(dir);

                // A single-axis AroundAxis drops that component, projecting the direction onto the
                // plane normal to that axis; XYZ and the two-axis values leave it unchanged.
                // Example: AroundAxis=Z turns (0,3,4) into (0,3,0).
                switch (AroundAxis)
                {
                    case AxisType.X:
                        dir.x = 0;
                        break;
                    case AxisType.Y:
                        dir.y = 0;
                        break;
                    case AxisType.Z:
                        dir.z = 0;
                        break;

                    default:
                        break;
                }

                return Matrix4.Rotation(AxisVector, dir, Vec3.Zero);
            }

            /// <summary>
            /// Lists only control point ids and, unlike the base method, no term parameters, which
            /// matches GetMatrix never reading terms.
            /// </summary>
            public override List<string> GetDependencies()
            {
                List<string> list = new List<string>();
                if (Ref != null)
                {
                    list.Add(Ref);
                }
                if (Pivot != null)
                {
                    list.Add(Pivot);
                }
                if (Towards != null)
                {
                    list.Add(Towards);
                }
                return list;
            }
        }

        /// <summary>
        /// Produces a fixed matrix from the selected jaw's bottom plane; terms and Axis play no
        /// part in it.
        /// </summary>
        [System.Serializable()]
        public class Alignment : AffineTransform
        {
            [XmlAttribute]
            [DefaultValueAttribute(ModelAttachmentLibraryEntry.JawType.Any)]
            public JawType Jaw = JawType.Any;
            [XmlAttribute]
            [DefaultValueAttribute(true)]
            public bool AutoFlip = true;
            [XmlAttribute]
            [DefaultValueAttribute(false)]
            public bool RelativeToBottom;

            public override Matrix4 GetMatrix(IParameterProvider param)
            {
                Matrix4 alignment = Matrix4.Identity;
                // With Jaw Any the provider's InitiallyOnUpperJaw decides. Otherwise only Upper
                // passes true, so Lower and None both request the lower jaw's plane.
                CPlane bottomPlane = param.GetBottomPlane(Jaw == JawType.Any ? param.InitiallyOnUpperJaw : Jaw == JawType.Upper);
                // A plane normal with negative z selects the flipped branch; otherwise only the
                // RelativeToBottom offset can apply.
                if (bottomPlane.Normal.z < 0)
                {
                    // Negating [0,0] and [2,2] gives diag(-1,1,-1), a half turn about the Y axis.
                    // The determinant stays 1, so the mesh is turned over without being mirrored.
                    if (AutoFlip)
                    {
                        alignment[0, 0] = -1;
                        alignment[2, 2] = -1;
                    }
                    if (RelativeToBottom)
                    {
                        // The sign of the offset follows the normal: a DistanceToOrigin of 5 puts
                        // -5 at [3,2] when the normal points down, and 5 otherwise.
                        alignment[3, 2] = -bottomPlane.DistanceToOrigin;
                    }
                }
                else if (RelativeToBottom)
                {
                    alignment[3, 2] = bottomPlane.DistanceToOrigin;
                }
                return alignment;
            }
        }

        /// <summary>
        /// Holds placement transforms, constraints and the Move and Rotate axis sets that
        /// GetTranslationRestriction and GetRotationRestriction read. Both sets default to XYZ,
        /// meaning unrestricted.
        /// </summary>
        [System.Serializable()]
        public class PlacementType
        {

            [XmlElement(typeof(Rotation), ElementName = "Rotation")]
            [XmlElement(typeof(Scaling), ElementName = "Scaling")]
            [XmlElement(typeof(Translation), ElementName = "Translation")]
            [XmlElement(typeof(Orientation), ElementName = "Orientation")]
            [XmlElement(typeof(Alignment), ElementName = "Alignment")]
            public AffineTransform[] Transforms;
            
            [XmlElement(ElementName = "Constraint")]
            public Constraint[] Constraints;

            [XmlAttribute]
            [DefaultValueAttribute(ModelAttachmentLibraryEntry.JawType.Any)]
            public JawType Jaw = JawType.Any;

            [XmlAttribute]
            [DefaultValueAttribute(ModelAttachmentLibraryEntry.AxisType.XYZ)]
            public AxisType Move = AxisType.XYZ;

            [XmlAttribute]
            [DefaultValueAttribute(ModelAttachmentLibraryEntry.AxisType.XYZ)]
            public AxisType Rotate = AxisType.XYZ;

            [XmlAttribute]
            [DefaultValueAttribute(false)]
            public bool GroupAll;


            [System.Serializable()]
            public class Constraint
            {
                [XmlAttribute]
                public ConstraintType Type;

                public enum ConstraintType
                {
                    None,
                    NoTranslationX,
                    NoTranslationY,
                    NoTranslationZ,
                    RotationX,
                    RotationY,
                    RotationZ,
                    FlipRotationX,
                    FlipRotationY,
                    FlipRotationZ,
                    NoRotation,
                    Orthogonal,
                    OrthogonalInteger,
                    SpecialOrthogonal,
                    OnBottomPlane,
                    OnPerimeter,
                }

                /// <summary>
                /// XmlSerializer needs the parameterless constructor; the typed overload builds
                /// constraints in code.
                /// </summary>
                public Constraint() { }

                public Constraint(ConstraintType type) {
                    Type = type;
                }
            }
        }

        #region Mesh providers

        /// <summary>
        /// Each subclass turns its XML description into a MeshProvider, and all five hand their
        /// Transforms to that provider's constructor.
        /// </summary>
        [System.Serializable()]
        public abstract class MeshProviderBase
        {
            [XmlElement(typeof(Rotation), ElementName = "Rotation")]
            [XmlElement(typeof(Scaling), ElementName = "Scaling")]
            [XmlElement(typeof(Translation), ElementName = "Translation")]
            [XmlElement(typeof(Orientation), ElementName = "Orientation")]
            [XmlElement(typeof(Alignment), ElementName = "Alignment")]
            public AffineTransform[] Transforms;

            /// <summary>
            /// MeshFile reads entry.FullDirectoryName for its file, and every provider receives
            /// param for parameter values and control points.
            /// </summary>
            public abstract MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry,IParameterProvider param);
        }

        [System.Serializable()]
        public class Tube : MeshProviderBase
        {
            /// <summary>
            /// Radius, BallRadius and DesiredEdgeLength stay strings here and are copied unchanged
            /// to MeshTubeProvider.
            /// </summary>
            [XmlAttribute]
            [DefaultValueAttribute(null)]
            public string Radius;

            [XmlAttribute]
            [DefaultValueAttribute("#00ff00")]
            public string BallColor = "#00ff00";

            [XmlAttribute]
            [DefaultValueAttribute(null)]
            public string BallRadius;

            [XmlAttribute]
            [DefaultValueAttribute(true)]
            public bool ShowCenterLine = true;

            [XmlAttribute]
            [DefaultValueAttribute(null)]
            public string DesiredEdgeLength;

            [XmlAttribute]
            [DefaultValueAttribute(8)]
            public int GirthControlPointCount = 8;

            public class ControlPointRef
            {
                [XmlElement(typeof(Rotation), ElementName = "Rotation")]
                [XmlElement(typeof(Scaling), ElementName = "Scaling")]
                [XmlElement(typeof(Translation), ElementName = "Translation")]
                [XmlElement(typeof(Orientation), ElementName = "Orientation")]
                [XmlElement(typeof(Alignment), ElementName = "Alignment")]
                public AffineTransform[] Transforms;

                [XmlAttribute()]
                [DefaultValueAttribute(null)]
                public string Ref;
            }

            [XmlElement(ElementName = "ControlPointRef")]
            public ControlPointRef[] ControlPointRefs;

            /// <summary>
            /// Copies the settings into a MeshTubeProvider and converts each ControlPointRef,
            /// appending its transforms in document order; null arrays add nothing.
            /// </summary>
            public override MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry,IParameterProvider param)
            {
                MeshTubeProvider tube = new MeshTubeProvider(param, Transforms)
                {
                    Radius = Radius,
                    BallRadius = BallRadius,
                    BallColor = BallColor,
                    ShowCenterLine = ShowCenterLine,
                    DesiredEdgeLength = DesiredEdgeLength,
                    GirthControlPointCount = GirthControlPointCount
                };
                if (ControlPointRefs != null)
                {
                    foreach (var cpr in ControlPointRefs)
                    {
                        MeshTubeProvider.ControlPointRef cp = new MeshTubeProvider.ControlPointRef();
                        cp.Ref = cpr.Ref;
                        if (cpr.Transforms != null)
                        {
                            foreach (var cptr in cpr.Transforms)
                            {
                                cp.Transformations.Add(cptr);
                            }
                        }

                        tube.ControlPointRefs.Add(cp);

                    }
                }
                return tube;
            }
        }

        /// <summary>
        /// A mesh loaded from a file in the entry's directory, with optional retriangulation, a
        /// per-jaw Z origin and label-based selections.
        /// </summary>
        [System.Serializable()]
        public class MeshFile : MeshProviderBase
        {
            [XmlAttribute]
            public string FileName;
            
            [XmlAttribute]
            [DefaultValueAttribute(false)]
            public bool Retriangulate;

            [XmlAttribute]
            [DefaultValueAttribute(1.0)]
            public double RetriangulateEdgeLength=1;

            [XmlAttribute]
            [DefaultValueAttribute(1.0)]
            public double RetriangulateNormalThreshold=1;

            [XmlAttribute]
            [DefaultValueAttribute(true)]
            public bool RetriangulateAssignLabels=true;

            public enum ZOriginType
            {
                Zero,
                Top,
                Center,
                Bottom
            }

            /// <summary>
            /// ZOrigin is the shared fallback, and ZOriginUpper and ZOriginLower return it until
            /// they are set, so one attribute covers both jaws.
            /// </summary>
            [XmlAttribute]
            [DefaultValueAttribute(ZOriginType.Zero)]
            public ZOriginType ZOrigin;

            [XmlAttribute]
            public ZOriginType ZOriginUpper
            {
                get
                {
                    // The nullable backing field distinguishes an unset value from an explicit
                    // Zero.
                    return _ZOriginUpper ?? ZOrigin;
                }
                set
                {
                    _ZOriginUpper = value;
                }
            }

            [XmlAttribute]
            public ZOriginType ZOriginLower
            {
                get
                {
                    return _ZOriginLower ?? ZOrigin;
                }
                set
                {
                    _ZOriginLower = value;
                }
            }

            [XmlElement(typeof(Select), ElementName = "Select")]
            public Select[] SelectTransforms;

            private ZOriginType? _ZOriginUpper;
            private ZOriginType? _ZOriginLower;

            [System.Serializable()]
            public class Select
            {                
                [XmlElement(typeof(Rotation), ElementName = "Rotation")]
                [XmlElement(typeof(Scaling), ElementName = "Scaling")]
                [XmlElement(typeof(Translation), ElementName = "Translation")]
                [XmlElement(typeof(Orientation), ElementName = "Orientation")]
                [XmlElement(typeof(Alignment), ElementName = "Alignment")]
                public AffineTransform[] Transforms;
                /// <summary>
                /// Label goes through a string, so an unknown name does not stop deserialization.
                /// The failure is reported through ErrorReporting, and Enum.TryParse leaves Label
                /// at its default value.
                /// </summary>
                [XmlAttribute("Label")]
                public String LabelStr
                {
                    get
                    {
                        return Label.ToString();
                    }
                    set
                    {
                        if (!Enum.TryParse<FeatureLabel>(value, out Label))
                        {
                            ErrorReporting.HandleException(new InvalidOperationException("Incompatible FeatureLabel in XML: " + value));
                        }
                    }
                }

                [XmlIgnore]
                public FeatureLabel Label;
                [XmlAttribute]
                public bool Invert;
            }

            /// <summary>
            /// FileName is passed to the provider together with entry.FullDirectoryName, so that
            /// directory has to be assigned before this runs.
            /// </summary>
            public override MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry, IParameterProvider param)
            {
                MeshFileProvider mf = new MeshFileProvider(param, entry.FullDirectoryName, FileName, Transforms, Retriangulate, RetriangulateEdgeLength, RetriangulateNormalThreshold, RetriangulateAssignLabels);

                // Each jaw gets at most one origin flag, and Zero sets none. Example:
                // ZOrigin=Bottom with ZOriginUpper=Top sets ZOriginMaxUpper and ZOriginMinLower.
                switch (ZOriginUpper)
                {
                    case ZOriginType.Top:
                        mf.ZOriginMaxUpper = true;
                        break;
                    case ZOriginType.Center:
                        mf.ZOriginCenterUpper = true;
                        break;
                    case ZOriginType.Bottom:
                        mf.ZOriginMinUpper = true;
                        break;
                    default:
                        break;
                }
                switch (ZOriginLower)
                {
                    case ZOriginType.Top:
                        mf.ZOriginMaxLower = true;
                        break;
                    case ZOriginType.Center:
                        mf.ZOriginCenterLower = true;
                        break;
                    case ZOriginType.Bottom:
                        mf.ZOriginMinLower = true;
                        break;
                    default:
                        break;
                }
                // Select entries are added in document order, each with its transforms, label and
                // invert flag.
                if (SelectTransforms != null)
                {
                    foreach (var sel in SelectTransforms)
                    {
                        mf.addSelect(sel.Transforms, sel.Label, sel.Invert);
                    }
                }
                return mf;
            }

            /// <summary>
            /// XmlSerializer needs the parameterless constructor; the string overload sets FileName
            /// for meshes built in code.
            /// </summary>
            public MeshFile() {}
            public MeshFile(String name) {
                FileName = name;
            }
        }

        [System.Serializable()]
        public class Prism : MeshProviderBase
        {
            [XmlElement(typeof(Vec3), ElementName = "Point")]
            public Vec3[] Points;

            [XmlAttribute]
            [DefaultValueAttribute(Prism.Shape.Custom)]
            public Shape ShapeType;

            [XmlAttribute]
            public bool Mirror;

            [XmlAttribute]
            [DefaultValueAttribute(null)]
            public string Length;

            [XmlAttribute]
            [DefaultValueAttribute(null)]
            public string BallRadius;

            [XmlAttribute]
            [DefaultValueAttribute("#00ff00")]
            public string BallColor = "#00ff00";

            [XmlAttribute]
            [DefaultValueAttribute("#00ff00")]
            public string ArrowColor = "#ff0000";

            public enum Shape
            {
                Custom,
                Circle,
                Rectangle,
                Triangle
            };

            public override MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry, IParameterProvider param)
            {
                // ShapeType is passed as an integer, so the declared order Custom=0, Circle=1,
                // Rectangle=2, Triangle=3 carries meaning for MeshPrismProvider.
                return new MeshPrismProvider(param, Transforms, Points, Mirror, (int)ShapeType) { Length = Length, BallRadius = BallRadius, BallColor = BallColor, ArrowColor = ArrowColor };
            }
        }

        [System.Serializable()]
        public class Profile : MeshProviderBase
        {
            public class EndInfo
            {

                /// <summary>
                /// Cap values are cast to int for ProfileProvider, so the order None=0, Flat=1,
                /// Round=2 carries meaning.
                /// </summary>
                public enum CapType
                {
                    None,
                    Flat,
                    Round
                }

                [XmlAttribute]
                public double Extrude;
                [XmlAttribute]
                public string ExtendTo;
                [XmlAttribute]
                public CapType Cap;
                [XmlAttribute]
                public CapType FailCap = CapType.None;
                [XmlAttribute]
                public double FailExtrude = 0;

            }

            [XmlElement(typeof(Vec3), ElementName = "Point")]
            public Vec3[] Points;
            
            [XmlAttribute]
            public bool Mirror;
            
            /// <summary>
            /// Front and Back are optional; when one is missing, the provider keeps its own
            /// settings for that end.
            /// </summary>
            public EndInfo Front;
            public EndInfo Back;

            public override MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry, IParameterProvider param)
            {
                ProfileProvider profile = new ProfileProvider(param, Transforms, Points, Mirror);

                if(Front != null)
                {
                    // Doubles are narrowed to float for the provider, keeping only about seven
                    // significant digits.
                    profile.FrontExtrusion = (float)Front.Extrude;
                    profile.FrontExtendTo = Front.ExtendTo;
                    profile.FrontCap = (int)Front.Cap;
                    profile.FrontFailCap = (int)Front.FailCap;
                    profile.FrontFailExtrusion = (float)Front.FailExtrude;
                }
                if (Back != null)
                {
                    profile.BackExtrusion = (float)Back.Extrude;
                    profile.BackExtendTo = Back.ExtendTo;
                    profile.BackCap = (int)Back.Cap;
                    profile.BackFailCap = (int)Back.FailCap;
                    profile.BackFailExtrusion = (float)Back.FailExtrude;
                }
                // The projection epsilon comes from application settings rather than the XML, so
                // every profile gets the same value.
                profile.ProjectionEpsilon = (float)Config.ApplicationSettings.ModelCreatorAttachmentProfileProjectionEpsilon;
                return profile;                      
            }
        }

        [System.Serializable()]
        public class SwitchedMesh : MeshProviderBase
        {
            /// <summary>
            /// Ref names the parameter handed to SwitchedMeshProvider, alongside each case's
            /// relation and value.
            /// </summary>
            [XmlAttribute(AttributeName = "Ref")]
            public string Parameter;

            [XmlElement(ElementName = "Case", IsNullable = false)]
            public Case[] Cases;

            /// <summary>
            /// A case may hold another Switch, which gives a tree of providers; Tube and Prism
            /// elements are not accepted inside a case.
            /// </summary>
            public class Case
            {
                [XmlAttribute(AttributeName = "Rel")]
                [DefaultValueAttribute(SwitchedMeshProvider.Case.RelationType.Greater)]
                public SwitchedMeshProvider.Case.RelationType Relation;

                [XmlAttribute("Value")]
                [DefaultValueAttribute(0.0)]
                public double Value;

                [XmlElement(typeof(MeshFile), ElementName = "MeshFile")]
                [XmlElement(typeof(Profile), ElementName = "Profile")]
                [XmlElement(typeof(SwitchedMesh), ElementName = "Switch")]
                public MeshProviderBase Mesh;
            }

            /// <summary>
            /// Cases must be non-null and each case needs a Mesh. Every child provider is built
            /// immediately, in case order, before the switch provider is created.
            /// </summary>
            public override MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry, IParameterProvider param)
            {
                SwitchedMeshProvider.Case[] cases = new SwitchedMeshProvider.Case[Cases.Length];
                for (int i = 0; i < Cases.Length; ++i)
                {
                    cases[i] = new SwitchedMeshProvider.Case(Cases[i].Relation, Cases[i].Value, Cases[i].Mesh.GetMeshProvider(entry, param));
                }
                SwitchedMeshProvider smp = new SwitchedMeshProvider(param, Transforms, Parameter, cases);
                return smp;
            }
        }

        #endregion

        /// <summary>
        /// One building block of the attachment: a mesh description plus rendering, selection, jaw
        /// and intersection settings, combined with the model according to Method.
        /// </summary>
        [System.Serializable()]
        public class Component
        {
            public enum MethodType
            {
                Additive,
                AdditiveOmittingCavities,
                AdditiveInsideCavities,
                Subtractive,
                Embed,
                EmbedNegative,
            }

            /// <summary>
            /// A component accepts all five mesh kinds, whereas a Switch case accepts only
            /// MeshFile, Profile and Switch.
            /// </summary>
            [XmlElement(typeof(MeshFile), ElementName = "MeshFile")]
            [XmlElement(typeof(Profile), ElementName = "Profile")]
            [XmlElement(typeof(SwitchedMesh), ElementName = "Switch")]
            [XmlElement(typeof(Tube), ElementName = "Tube")]
            [XmlElement(typeof(Prism), ElementName = "Prism")]
            public MeshProviderBase Mesh;
            
            [XmlAttribute]
            public String Id;
            
            [XmlAttribute]
            public String UniqueId;

            /// <summary>
            /// ForceLayer starts at Layer value 0, which matches its DefaultValue, so the attribute
            /// is written only when changed.
            /// </summary>
            [XmlAttribute]
            [DefaultValueAttribute(default(Layer))]
            public Layer ForceLayer = 0;

            [XmlElement(ElementName = "Material", Namespace = "http://welnodor.com/config/color")]
            public ColorDefinition Material;

            [XmlElement(ElementName = "MaterialSelected", Namespace = "http://welnodor.com/config/color")]
            public ColorDefinition MaterialSelected;

            [XmlElement(ElementName = "RenderEffect", Namespace = "http://welnodor.com/config/rendereffect")]
            public RenderEffectSettings RenderEffect = null;

            [XmlElement(ElementName = "RenderEffectSelected", Namespace = "http://welnodor.com/config/rendereffect")]
            public RenderEffectSettings RenderEffectSelected = null;

            [XmlElement(ElementName = "ControlPoint")]
            public ControlPoint[] ControlPoints;
            
            [XmlElement(typeof(Rotation), ElementName = "Rotation")]
            [XmlElement(typeof(Scaling), ElementName = "Scaling")]
            [XmlElement(typeof(Translation), ElementName = "Translation")]
            [XmlElement(typeof(Orientation), ElementName = "Orientation")]
            [XmlElement(typeof(Alignment), ElementName = "Alignment")]
            public AffineTransform[] Transforms;

            /// <summary>
            /// XmlElement without a name uses the field name, so these elements are called
            /// IntersectionTests, unlike the entry-level IntersectionTestOverride elements.
            /// </summary>
            [XmlElement]
            public IntersectionTestOverride[] IntersectionTests;

            [XmlAttribute]
            [DefaultValueAttribute(ModelAttachmentLibraryEntry.JawType.Any)]
            public JawType IfJaw = JawType.Any;

            [XmlAttribute]
            [DefaultValueAttribute(ModelAttachmentLibraryEntry.JawType.Any)]
            public JawType ForceJaw = JawType.Any;

            [XmlAttribute]
            [DefaultValueAttribute(MouseColliderState.NotSelectable)]
            public MouseColliderState MouseColliderState = MouseColliderState.NotSelectable;

            [XmlAttribute]
            [DefaultValueAttribute(MouseColliderState.NotSelectable)]
            public MouseColliderState MouseColliderStateWhenSelected = MouseColliderState.NotSelectable;

            [XmlAttribute]
            [DefaultValueAttribute(true)]
            public Boolean FlatShadingOnly = true;

            [XmlAttribute]
            [DefaultValueAttribute(false)]
            public Boolean MultiInstance = false;

            [XmlAttribute]
            public MethodType Method;

            /// <summary>
            /// Nullable and without attributes, so it is serialized as an element and stays null
            /// when the element is absent.
            /// </summary>
            public Boolean? StippleTransparency;
        }

        [System.Serializable()]
        public class IntersectionTestOverride
        {

            public enum ResultType
            {
                Test,
                Never,
                Always,
                Require,
                Deny
            }

            [XmlAttribute]
            public ResultType Result;

            /// <summary>
            /// Base lists jaws by JawType name in BaseRef elements, and Components lists component
            /// names in ComponentRef elements.
            /// </summary>
            [XmlElement(ElementName = "BaseRef")]
            public JawType[] Base;

            [XmlElement(ElementName = "ComponentRef")]
            public String[] Components;

            [XmlElement(ElementName = "LayerRef")]
            [DefaultValueAttribute(null)]
            public LayerReference Layer;

            /// <summary>
            /// LayerReference has no members, so a LayerRef element matters only by being present:
            /// it deserializes to an instance, and its absence leaves null.
            /// </summary>
            public class LayerReference
            {
            }
        }

        [System.Serializable()]
        public class Parameter
        {
            public enum ScopeType
            {
                Single,
                Pair,
                All,
                Global,
                Extern
            }

            /// <summary>
            /// The element text becomes Name and may include surrounding whitespace, which the Id
            /// fallback trims.
            /// </summary>
            [XmlText]
            public string Name;

            [XmlIgnore]
            public string TranslatedName
            {
                get
                {
                    // Name is the argument passed to GetLocalization here, whereas the entry's
                    // localized strings pass Keyword.
                    return Names.GetLocalization(Name);
                }
            }

            [XmlElement(ElementName = "Text")]
            public ModelLibraryLocalizedString[] Names;

            [XmlIgnore]
            private string id;
            [XmlAttribute]
            public String Id
            {
                // Without an explicit Id attribute, a None ConstructionParam yields the trimmed
                // Name, and any other value yields the enum member name. Example: Name " Height "
                // gives "Height". Name must be non-null in that branch.
                get
                {
                    if (id == null)
                    {
                        return ConstructionParam == ConstructionParam.None ? Name.Trim() : ConstructionParam.ToString();
                    }
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [XmlAttribute]
            public ConstructionParam ConstructionParam;

            /// <summary>
            /// When the attributes are absent, the range is Min 0 to Max 1 with Default 0, two
            /// decimals and unit mm.
            /// </summary>
            [XmlAttribute]
            public double Min;

            [XmlAttribute]
            public double Max = 1;

            [XmlAttribute]
            public double Default = 0;

            [XmlAttribute]
            public int Decimals = 2;

            [XmlAttribute]
            public string Unit = "mm";

            [XmlAttribute]
            public ScopeType Scope;
        }
    }
}
