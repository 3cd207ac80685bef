/*
 * Describes one attachment library entry as an XML document and turns parts of it into geometry at
 * run time. XmlSerializer fills the public fields, and repeated element names choose which
 * transform subclass or mesh kind is created. Keyword and FullDirectoryName are not in the XML, so
 * they must be assigned after loading and before the localized strings or full paths are read.
 * Each AffineTransform sums its terms against an IParameterProvider to build a Matrix4, and mesh
 * descriptions become MeshProvider objects, with a switch building its cases recursively. The
 * entry also maps the placement's Move and Rotate axis masks to FreeformSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DentalBaseDotNet;
using System.Xml.Serialization;
using ModelAttachmentsDotNet;
using DentalConfig;
using System.Diagnostics;

namespace EvreNor
{
	[Serializable]
    [XmlRoot(ElementName = "LibraryEntry",
		Namespace = "http://welnodor.com/model/attachment")]
	public partial class ModelAttachmentLibraryEntry : IModelBuilderLibraryEntry
	{
		/// <summary>
		/// Every DisplayInformation element is collected into this array. The DisplayInformation
		/// property picks one entry, passing Keyword as the argument, and unlike
		/// AttachmentDescription it hands the array on without a null check.
		/// </summary>
		[XmlElement(ElementName = "DisplayInformation")]
		public ModelLibraryLocalizedString[] DisplayInformationList;
        [XmlIgnore]
        public string DisplayInformation => DisplayInformationList.GetLocalization(Keyword);
        
		[XmlElement(ElementName = "AttachmentDescription")]
		public ModelLibraryLocalizedString[] AttachmentDescriptionList;
        [XmlIgnore]
        public string AttachmentDescription
        {
            get
            {
                // An entry without any AttachmentDescription element yields null and
                // GetLocalization is not called.
                if(AttachmentDescriptionList == null)
                {
                    return null;
                }
                return AttachmentDescriptionList.GetLocalization(Keyword);
            }
        }
        
		[XmlElement(ElementName = "AttachmentPreviewFileName")]
		public string AttachmentPreviewFileName;
        [XmlIgnore]
        public string AttachmentPreviewFullPath
        {
            get {
                // Joins directory and file name with a backslash, so "lib" and "front.png" give
                // "lib\front.png". FullDirectoryName must be set first, because a null directory
                // concatenates as empty and leaves just "\front.png".
                if (AttachmentPreviewFileName == null)
                {
                    return null;
                }
                return FullDirectoryName + "\\" + AttachmentPreviewFileName;
            }
        }

        [XmlElement(ElementName = "SupplierLogoFileName")]
        public string SupplierLogoFileName;
        [XmlIgnore]
		public string SupplierLogoFullPath 
        {
			get {
				// Uses the same join as the preview path; a missing logo element gives null rather
				// than a bare directory.
				if (SupplierLogoFileName == null)
				{
					return null;
				}
				return FullDirectoryName + "\\" + SupplierLogoFileName;
			}
		}

        public string Supplier;

        /// <summary>
        /// Not read from XML. It is the folder that the preview and logo file names are relative
        /// to, and it must be assigned before those paths are used.
        /// </summary>
        [XmlIgnore]
		public string FullDirectoryName;

        public string DRMKeyword;

        [XmlElement(ElementName = "ControlPoint")]
		public ControlPoint[] ControlPoints;

		/// <summary>
		/// Placement and Peer share one type; a missing Placement element leaves this null, which
		/// the restriction methods at the end treat as XYZ.
		/// </summary>
		public PlacementType Placement;

		public PlacementType Peer;
        
        [XmlElement(ElementName = "Component")]
		public Component[] Components;

		// For two models tests for intersection
		[XmlElement(ElementName = "IntersectionTestOverride")]
		public IntersectionTestOverride[] IntersectionTestOverrides;

		[XmlElement(ElementName = "Parameter")]
		public Parameter[] Parameters;

        /// <summary>
        /// Id, Type, the colours and Radius are XML attributes, while the nullable Location and
        /// Direction are child elements that are simply absent when null.
        /// </summary>
        [Serializable]
		public class ControlPoint
		{
			// Control point derived from three features...
			[XmlAttribute]
			public string Id;

			// e.g. Type="Project"
			[XmlAttribute("Type")]
			public ControlPointType Type;

			[XmlAttribute]
			public string Color;
			[XmlAttribute]
			public string ArrowColor;

			// Initialized with location
			public Vec3? Location;

			// Initialized with direction
			public Vec3? Direction;

			/// <summary>
			/// Each element name selects the AffineTransform subclass to instantiate, so a Rotation
			/// element becomes a Rotation object. The same five mappings are repeated on every
			/// Transforms array here, and a new subclass must be added to each list to be readable.
			/// </summary>
			[XmlElement(Type = typeof(Rotation), ElementName = "Rotation")]
			[XmlElement(Type = typeof(Scaling), ElementName = "Scaling")]
			[XmlElement(Type = typeof(Translation), ElementName = "Translation")]
			[XmlElement(Type = typeof(Orientation), ElementName = "Orientation")]
            [XmlElement(Type = typeof(Alignment), ElementName = "Alignment")]
            public AffineTransform[] Transforms;

			/// <summary>
			/// Has no DefaultValue attribute, so it is written to XML even when it is 1.0.
			/// </summary>
			[XmlAttribute]
			public double Radius = 1.0;

			public enum ControlPointType
			{
				Global,
				Local,
				Project,
				ProjectXY,
				ProjectDirection,
				ProjectPerimeter
			}
		}

		/// <summary>
		/// Base of the five transform kinds. Subclasses compute a Matrix4 from the scalar that
		/// GetValue sums from the terms, masked by Axis, and report the parameter or control-point
		/// names they read through GetDependencies.
		/// </summary>
		[Serializable]
		public abstract class AffineTransform : IAffineTransform
		{
			/// <summary>
			/// DefaultValue matches the initializer, so XYZ is omitted when writing, and a missing
			/// attribute keeps XYZ when reading.
			/// </summary>
			[XmlAttribute]
			[DefaultValue(AxisType.XYZ)]
			public AxisType Axis = AxisType.XYZ;

			/// <summary>
			/// ParameterRef and Const elements may be mixed in any order and their values are
			/// added. For example, a ParameterRef named Height with Coefficient 0.5 (Height at 4)
			/// plus a Const of 1 evaluates to 0.5*4+1 = 3.
			/// </summary>
			[XmlElement(Type = typeof(ParameterReference), ElementName = "ParameterRef")]
			[XmlElement(Type = typeof(Constant), ElementName = "Const")]
			public Term[] terms;

			public abstract Matrix4 GetMatrix(IParameterProvider param);
            /// <summary>
            /// Turns the Axis bit mask into a 0/1 vector using X=1, Y=2 and Z=4, so XZ (5) gives
            /// (1, 0, 1) and None gives the zero vector.
            /// </summary>
            protected Vec3 AxisVector => new Vec3(
                (Axis & AxisType.X) != 0 ? 1.0 : 0.0,
                (Axis & AxisType.Y) != 0 ? 1.0 : 0.0,
                (Axis & AxisType.Z) != 0 ? 1.0 : 0.0);

            /// <summary>
            /// Collects the names read by the terms. Constant reports null and is skipped, so the
            /// list holds one entry per ParameterRef, duplicates included, and it is empty when
            /// terms is null.
            /// </summary>
            public virtual List<string> GetDependencies()
			{
				var list = new List<string>();
				if (this.terms == null)
				{
					return list;
				}
				foreach (var term in this.terms)
				{
					var dep = term.GetDependency();
					if (dep != null)
					{
						list.Add(dep);
					}
				}
				return list;
			}

            /// <summary>
            /// With no terms the result is 0, which gives Rotation a zero angle and gives Scaling a
            /// zero factor on the selected axes.
            /// </summary>
            protected double GetValue(IParameterProvider param)
            {
                double x = 0;
                if (terms != null)
                {
                    foreach (Term term in terms)
                    {
                        x += term.Evaluate(param);
                    }
                }
                return x;
            }

            #region nested classes
            public abstract class Term
			{
				public abstract double Evaluate(IParameterProvider paramp);

				public abstract string GetDependency();
			}

			/// <summary>
			/// Coefficient defaults to 1.0, so a bare ParameterRef contributes the parameter value
			/// unchanged.
			/// </summary>
			public class ParameterReference : Term
			{
				[XmlText]
				public string Name;

				[XmlAttribute]
				public double Coefficient = 1.0;

				public override double Evaluate(IParameterProvider param)
				{
					return param.GetParameter(Name) * Coefficient;
				}

				public override string GetDependency()
				{
					return Name;
				}
			}

			/// <summary>
			/// Stores the number as a double but exposes it to XML as text through Value.
			/// Formatting and parsing use the invariant culture, so the decimal separator is always
			/// '.' regardless of the machine's locale.
			/// </summary>
			public class Constant : Term
			{
				private double constval;

				[XmlText]
				public string Value
				{
					get { return constval.ToString(CultureInfo.InvariantCulture); }

					set { constval = Convert.ToDouble(value, CultureInfo.InvariantCulture); }
				}

				/// <summary>
				/// XmlSerializer needs this parameterless constructor; the other one is for code
				/// that builds constants directly.
				/// </summary>
				public Constant()
				{
				}

				public Constant(double c)
				{
					constval = c;
				}

				public override double Evaluate(IParameterProvider param)
				{
					return constval;
				}

				public override string GetDependency()
				{
					return null;
				}
			}
			#endregion
		}

		#region Affine Transforms
		[Serializable]
		public class Rotation : AffineTransform
		{
			[XmlAttribute]
			public double PivotX;

			[XmlAttribute]
			public double PivotY;

			[XmlAttribute]
			public double PivotZ;

			public override Matrix4 GetMatrix(IParameterProvider param)
			{
				// The summed terms are an angle in degrees, converted to radians here, so 90
				// becomes PI/2. The rotation is about AxisVector through the pivot point, whose
				// attributes default to 0.
				double angle = GetValue(param);
                return Matrix4.Rotation(AxisVector, angle * (Math.PI/180.0), new Vec3(PivotX, PivotY, PivotZ)); 
            }
		}

		[Serializable]
		public class Scaling : AffineTransform
		{
			[XmlAttribute]
			public double PivotX;

			[XmlAttribute]
			public double PivotY;

			[XmlAttribute]
			public double PivotZ;

			public override Matrix4 GetMatrix(IParameterProvider param)
			{
				// Only axes set in Axis get the factor and the others keep 1.0, so Axis Z with a
				// value of 2 yields the scale vector (1, 1, 2) about the pivot.
				double scalingAmount = GetValue(param);
				return Matrix4.Scaling(
					new Vec3(
						(Axis & AxisType.X) != 0 ? scalingAmount : 1.0,
						(Axis & AxisType.Y) != 0 ? scalingAmount : 1.0,
						(Axis & AxisType.Z) != 0 ? scalingAmount : 1.0),
					new Vec3(PivotX, PivotY, PivotZ));
            }
		}

		[Serializable]
		public class Translation : AffineTransform
		{
			[XmlAttribute]
			public string Ref;

			[XmlAttribute]
			public string DirRef;

			public override Matrix4 GetMatrix(IParameterProvider param)
			{
				// Without DirRef, or when that control point is not found, the direction starts as
				// the diagonal (1, 1, 1) before masking.
				var dir = new Vec3(1, 1, 1);
				if (DirRef != null)
				{
					var cp = param.GetControlPoint(DirRef);
					if (cp != null)
						dir = cp.Direction;
				}

				// Masking happens before Normalize so that the length equals the term value. Axis
				// XY with no DirRef gives (1, 1, 0), normalized to about (0.707, 0.707, 0), and a
				// value of 2 gives about (1.414, 1.414, 0).
				if ((Axis & AxisType.X) == 0)
					dir.x = 0;
				if ((Axis & AxisType.Y) == 0)
					dir.y = 0;
				if ((Axis & AxisType.Z) == 0)
					dir.z = 0;
				dir.Normalize();
                dir *= GetValue(param);

				// With Ref set, the control point's location is added to the offset and the mask
				// is applied again, so the location's components on excluded axes are dropped too.
				// A Ref that is not found leaves the masked offset as it is.
				if (Ref != null)
				{
					var cp = param.GetControlPoint(Ref);
					if (cp != null)
					{
						dir += cp.Location;
					}
					if ((Axis & AxisType.X) == 0)
						dir.x = 0;
					if ((Axis & AxisType.Y) == 0)
						dir.y = 0;
					if ((Axis & AxisType.Z) == 0)
						dir.z = 0;
				}

				return Matrix4.Translation(dir);
			}

			/// <summary>
			/// Adds the control-point names after the term dependencies, Ref before DirRef.
			/// </summary>
			public override List<string> GetDependencies()
			{
				var list = base.GetDependencies();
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

        [Serializable]
		public class Orientation : AffineTransform
		{
			// Pivot is typically different than ref
			// In pivot case, we wish to turn ref in direction pivot->towards
			// In ref case, we wish to turn ref into reference direction

            // Pivot around which the orientation is rotated
            [XmlAttribute]
			public string Pivot;

            // Reference orientation
			[XmlAttribute]
			public string Ref;

            // Target orientation
			[XmlAttribute]
			public string Towards;

			[XmlAttribute]
			public AxisType AroundAxis = AxisType.XYZ;
			
			/// <summary>
			/// Ref takes precedence, and Pivot and Towards are then ignored. With Ref null, both
			/// Pivot and Towards must resolve. Any lookup that fails returns the identity matrix,
			/// so the orientation has no effect.
			/// </summary>
			public override Matrix4 GetMatrix(IParameterProvider param)
			{
                Vec3 reference;

				if (this.Ref != null)
				{
					var refControlPoint = param.GetControlPoint(Ref);
					if (refControlPoint == null)
					{
						return Matrix4.Identity;
					}
					reference = refControlPoint.Direction;
				}
				else
				{
					var p1 = param.GetControlPoint(Pivot);
					var p2 = param.GetControlPoint(Towards);

					if (p1 == null || p2 == null)
					{
						return Matrix4.Identity;
					}

					// The pivot-to-towards vector is used without normalizing, so locations
					// (0,0,0) and (0,3,4) give (0,3,4).
					reference = p2.Location - p1.Location;
				}

				// The reference is taken as it comes from the control points. Applying the
				// inverted placement matrix as a direction transform expresses it in the frame
				// that the placement defines.
				var inverse = param.GetPlacementMatrix();
				inverse = inverse.Inverse();
				reference = inverse.MultDirMatrix(reference);
                
                // Zero out the terms along the given axis
                switch (AroundAxis)
				{
					// Only the single-axis values zero a component; XY, XZ, YZ, XYZ and None fall
					// through the switch and leave the reference whole.
					case AxisType.X:
						reference.x = 0;
						break;
					case AxisType.Y:
						reference.y = 0;
						break;
					case AxisType.Z:
						reference.z = 0;
						break;
				}
                
                // in the new coordinate frame we want that "reference" is aligned with the forward direction
                return Matrix4.Rotation(AxisVector, reference, Vec3.Zero);
			}

			/// <summary>
			/// Lists only the named control points, in Ref, Pivot, Towards order; unlike the base
			/// method it adds no parameter names from terms.
			/// </summary>
			public override List<string> GetDependencies()
			{
				var list = new List<string>();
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

		[Serializable]
		public class Alignment : AffineTransform
        {
            [XmlAttribute]
            [DefaultValue(JawType.Any)]
            public JawType Jaw = JawType.Any;

            [XmlAttribute]
			[DefaultValue(true)]
			public bool AutoFlip = true; // Has an influence on the result of the test!

			[XmlAttribute]
            [DefaultValue(false)]
            public bool RelativeToBottom;

			/// <summary>
			/// Builds the matrix from the jaw's bottom plane and does not read the terms.
			/// </summary>
			public override Matrix4 GetMatrix(IParameterProvider param)
			{
				var result = Matrix4.Identity;
                // Upper or Lower picks that jaw's plane. None is not Upper, so it passes false
                // just as Lower does. Any defers to the provider's InitiallyOnUpperJaw.
                var bottom 
                    = param.GetBottomPlane(Jaw != JawType.Any
                    ? Jaw == JawType.Upper
                    : param.InitiallyOnUpperJaw);

                // When the plane normal points to negative z, AutoFlip negates the [0,0] and [2,2]
                // entries, a 180-degree turn about y that flips x and z. In that case
                // RelativeToBottom sets [3,2] to the negated distance. With an upward normal only
                // RelativeToBottom acts, using the positive distance, so a distance of 5 gives 5,
                // or -5 for a downward plane.
                if (bottom.Normal.z < 0) // dentalbase imports...
                {
                    if (AutoFlip)
                    {
                        result[0, 0] = -1.0;
                        result[2, 2] = -1.0;
                    }
                    if (RelativeToBottom)
                    {
                        result[3, 2] = -bottom.DistanceToOrigin;
                    }
                }
                else if (RelativeToBottom)
                {
					result[3, 2] = bottom.DistanceToOrigin;
				}
                return result;
			}
		}
		#endregion

		#region Placement and Component

		[Serializable]
		public class PlacementType
		{
			// Only valid in Peer, means this entry is switched for all models simultaneously (rather than conditional on states of the pairing model)
			[XmlAttribute]
			[DefaultValue(false)]
			public bool GroupAll;

			[XmlElement(Type = typeof(Rotation), ElementName = "Rotation")]
			[XmlElement(Type = typeof(Scaling), ElementName = "Scaling")]
			[XmlElement(Type = typeof(Translation), ElementName = "Translation")]
			[XmlElement(Type = typeof(Orientation), ElementName = "Orientation")]
			[XmlElement(Type = typeof(Alignment), ElementName = "Alignment")]
			public AffineTransform[] Transforms;

			[XmlElement(ElementName = "Constraint")]
			public Constraint[] Constraints;

			[XmlAttribute]
			[DefaultValue(JawType.Any)]
			public JawType Jaw = JawType.Any;

			/// <summary>
			/// Bit mask of the axes along which movement is allowed; GetTranslationRestriction
			/// turns it into FreeformSettings.
			/// </summary>
			[XmlAttribute]
			[DefaultValue(AxisType.XYZ)]
			public AxisType Move = AxisType.XYZ;

			/// <summary>
			/// Bit mask read by GetRotationRestriction, where a two-axis value means rotation about
			/// the remaining axis.
			/// </summary>
			[XmlAttribute]
			[DefaultValue(AxisType.XYZ)]
			public AxisType Rotate = AxisType.XYZ;

			[Serializable]
			public class Constraint
			{
				[XmlAttribute]
				public ConstraintType Type;

				/// <summary>
				/// XmlSerializer needs this parameterless constructor; the typed one is for
				/// building constraints in code.
				/// </summary>
				public Constraint()
				{
				}

				public Constraint(ConstraintType type)
				{
					Type = type;
				}

				public enum ConstraintType
				{
					None,
					NoTranslationX,
					NoTranslationY,
					NoTranslationZ,
					RotationX,
					RotationY,
					RotationZ,
					FlipRotationX, // Same as rotation, only that the pairing model is flipped in current state
					FlipRotationY,
					FlipRotationZ,
					NoRotation,
					Orthogonal,
					OrthogonalInteger,
					SpecialOrthogonal,
					OnBottomPlane, // TestobjectOnBottomPlane
                    OnPerimeter
                }
			}
		}
		#endregion

		#region Mesh and Profile

		/// <summary>
		/// Common base of the mesh kinds. A subclass turns its XML description, the entry and a
		/// parameter provider into a MeshProvider, and Profile and SwitchedMesh pass Transforms
		/// along to theirs.
		/// </summary>
		[Serializable]
		public abstract class MeshProviderBase
		{
			// For now only affine transformations on profiles are supported
			[XmlElement(Type = typeof(Rotation), ElementName = "Rotation")]
			[XmlElement(Type = typeof(Scaling), ElementName = "Scaling")]
			[XmlElement(Type = typeof(Translation), ElementName = "Translation")]
			[XmlElement(Type = typeof(Orientation), ElementName = "Orientation")]
			[XmlElement(Type = typeof(Alignment), ElementName = "Alignment")]
			public AffineTransform[] Transforms;

			public abstract MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry,
				IParameterProvider param);
		}

		[Serializable]
		public partial class MeshFile : MeshProviderBase
		{
			[XmlAttribute]
			public string FileName;

			[XmlAttribute]
			[DefaultValue(ZOriginType.Zero)]
			public ZOriginType ZOrigin;

			/// <summary>
			/// These stay null until the XML sets ZOriginUpper or ZOriginLower, and while null each
			/// property falls back to ZOrigin. So ZOrigin Top alone means Top for both jaws, and
			/// ZOriginLower Bottom overrides only the lower one.
			/// </summary>
			private ZOriginType? _ZOriginUpper;
			private ZOriginType? _ZOriginLower;

			[XmlElement(Type = typeof(Select), ElementName = "Select")]
			public Select[] SelectTransforms;

			[XmlAttribute]
			public ZOriginType ZOriginUpper
			{
				get => this._ZOriginUpper ?? this.ZOrigin;
				set => this._ZOriginUpper = value;
			}

			[XmlAttribute]
			public ZOriginType ZOriginLower
			{
				get => this._ZOriginLower ?? this.ZOrigin;
				set => this._ZOriginLower = value;
			}

			/// <summary>
			/// Each DefaultValue matches its initializer, so retriangulation settings left at their
			/// defaults are omitted from written XML.
			/// </summary>
			[XmlAttribute]
			[DefaultValue(false)]
			public bool Retriangulate;

			[XmlAttribute]
			[DefaultValue(1.0)]
			public double RetriangulateEdgeLength = 1.0;

			[XmlAttribute]
			[DefaultValue(1.0)]
			public double RetriangulateNormalThreshold = 1.0;

			[XmlAttribute]
			[DefaultValue(true)]
			public bool RetriangulateAssignLabels = true;
			
			public MeshFile()
			{
			}

			public MeshFile(string name)
			{
				FileName = name;
			}

			[Serializable]
			public class Select
			{
				[XmlAttribute]
				public bool Invert;

				[XmlAttribute("Label")]
				public string LabelStr
				{
					get => this.Label.ToString();

					set
					{
						// An unknown name is reported through ErrorReporting, and Label is left at
						// the enum's default because Enum.TryParse sets it to default on failure.
						// Matching is case-sensitive, and numeric strings are accepted as well.
						if (!Enum.TryParse(value, out this.Label))
						{
							ErrorReporting.HandleException(new InvalidOperationException("Incompatible FeatureLabel in XML: " + value));
						}
					}
				}
				[XmlIgnore]
				public FeatureLabel Label;

				[XmlElement(Type = typeof(Rotation), ElementName = "Rotation")]
				[XmlElement(Type = typeof(Scaling), ElementName = "Scaling")]
				[XmlElement(Type = typeof(Translation), ElementName = "Translation")]
				[XmlElement(Type = typeof(Orientation), ElementName = "Orientation")]
				[XmlElement(Type = typeof(Alignment), ElementName = "Alignment")]
				public AffineTransform[] Transforms;
			}

			public enum ZOriginType
			{
				Zero,
				Top,    // PlaneFit2D based
				Center, // PlaneFit2D based
				Bottom  // PlaneFit2D based
			}
		}

		[Serializable]
		public class Profile : MeshProviderBase
		{
			[XmlElement(Type = typeof(Vec3), ElementName = "Point")]
			public Vec3[] Points;

			[XmlAttribute]
			public bool Mirror;

			public EndInfo Front;

			public EndInfo Back;

			public class EndInfo
			{
				[XmlAttribute]
				public double Extrude;

				[XmlAttribute]
				public string ExtendTo;

				[XmlAttribute]
				public CapType Cap;

				[XmlAttribute]
				public CapType FailCap;

				[XmlAttribute]
				public double FailExtrude;

				public enum CapType
				{
					None,
					Flat,
					Round
				}
			}

			public override MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry,
				IParameterProvider param)
			{
				// Front and Back are optional; a missing end element leaves that end's provider
				// properties unassigned.
				var provider = new ProfileProvider(param, Transforms, Points, Mirror);
				if (Front != null)
				{
					// Doubles are narrowed to float, and cap enums are passed as integers (None 0,
					// Flat 1, Round 2), so the order of CapType must not change.
					provider.FrontExtrusion = (float)Front.Extrude;
					provider.FrontExtendTo = Front.ExtendTo;
					provider.FrontCap = (int)Front.Cap;
					provider.FrontFailCap = (int)Front.FailCap;
					provider.FrontFailExtrusion = (float)Front.FailExtrude;
				}
				if (Back != null)
				{
					provider.BackExtrusion = (float)Back.Extrude;
					provider.BackExtendTo = Back.ExtendTo;
					provider.BackCap = (int)Back.Cap;
					provider.BackFailCap = (int)Back.FailCap;
					provider.BackFailExtrusion = (float)Back.FailExtrude;
				}
				// The projection epsilon is read from application settings on each call, not from
				// the XML.
				provider.ProjectionEpsilon = (float)Config.ApplicationSettings.ModelCreatorAttachmentProfileProjectionEpsilon;
				return provider;
			}
		}

		[Serializable]
		public class SwitchedMesh : MeshProviderBase
		{
			[XmlAttribute(AttributeName = "Ref")]
			public string Parameter;

			[XmlElement(ElementName = "Case")]
			public Case[] Cases;

			public class Case
			{
				/// <summary>
				/// A Case without Rel or Value attributes gets Equal and 0.0.
				/// </summary>
				[XmlAttribute(AttributeName = "Rel")]
				[DefaultValue(SwitchedMeshProvider.Case.RelationType.Equal)]
				public SwitchedMeshProvider.Case.RelationType Relation;

				[XmlAttribute]
				[DefaultValue(0.0)]
				public double Value;

				[XmlElement(Type = typeof(MeshFile), ElementName = "MeshFile")]
				[XmlElement(Type = typeof(Profile), ElementName = "Profile")]
				[XmlElement(Type = typeof(SwitchedMesh), ElementName = "Switch")]
				public MeshProviderBase Mesh;
			}

			public override MeshProvider GetMeshProvider(ModelAttachmentLibraryEntry entry,
				IParameterProvider param)
			{
				// Builds a provider for every case up front, recursing into nested MeshFile,
				// Profile or Switch elements, and leaves choosing among them by the Ref parameter
				// to SwitchedMeshProvider. Cases and each case's Mesh must be present, because
				// neither is checked for null here.
				var cases = new SwitchedMeshProvider.Case[this.Cases.Length];
				for (var i = 0; i < this.Cases.Length; i++)
				{
					cases[i] = new SwitchedMeshProvider.Case(this.Cases[i].Relation,
						this.Cases[i].Value,
						this.Cases[i].Mesh.GetMeshProvider(entry, param));
				}
				return new SwitchedMeshProvider(param, Transforms, Parameter, cases);
			}
		}

		[Serializable]
		public class Component
		{
			// For use in tcl procedures!
			[XmlAttribute]
			public string Id;

            // For use in setting colors in tcl or c#
            [XmlAttribute]
            public string UniqueId;

            [XmlAttribute]
			public MethodType Method;

			/// <summary>
			/// Written as a child element; when absent it stays null, not false.
			/// </summary>
			public bool? StippleTransparency;

			[XmlElement(Type = typeof(MeshFile), ElementName = "MeshFile")]
			[XmlElement(Type = typeof(Profile), ElementName = "Profile")]
			[XmlElement(Type = typeof(SwitchedMesh), ElementName = "Switch")]
			public MeshProviderBase Mesh;

			[XmlElement(ElementName = "Material", Namespace = "http://welnodor.com/config/color")]
			public ColorDefinition Material;

			[XmlElement(ElementName = "RenderEffect", Namespace = "http://welnodor.com/config/rendereffect")]
			public RenderEffectSettings.RenderEffectSettings RenderEffect;

			#region Variables
			[XmlElement(ElementName = "ControlPoint")]
			public ControlPoint[] ControlPoints;
			#endregion

			#region Affine transforms
			[XmlElement(Type = typeof(Rotation), ElementName = "Rotation")]
			[XmlElement(Type = typeof(Scaling), ElementName = "Scaling")]
			[XmlElement(Type = typeof(Translation), ElementName = "Translation")]
			[XmlElement(Type = typeof(Orientation), ElementName = "Orientation")]
			[XmlElement(Type = typeof(Alignment), ElementName = "Alignment")]
            public AffineTransform[] Transforms;
			#endregion

			/// <summary>
			/// Both default to Any, which is omitted from written XML.
			/// </summary>
			[XmlAttribute]
			[DefaultValue(JawType.Any)]
			public JawType IfJaw = JawType.Any;

			[XmlAttribute]
			[DefaultValue(JawType.Any)]
			public JawType ForceJaw = JawType.Any;

			public enum MethodType
			{
				Additive,
				AdditiveOmittingCavities,
				AdditiveInsideCavities,
				Subtractive
			}
		}

		// when two models are checked against each other for intersection,
		// we might either force or forbid the test. Here you force/forbid it
		[Serializable]
		public class IntersectionTestOverride
		{
			[XmlAttribute]
			public ResultType Result;

			/// <summary>
			/// Every BaseRef and ComponentRef element is gathered into these arrays in document
			/// order.
			/// </summary>
			[XmlElement(ElementName = "BaseRef")]
			public JawType[] Base;

			[XmlElement(ElementName = "ComponentRef")]
			public string[] Components;

			public enum ResultType
			{
				Test,
				Never,
				Always,
				Require,
				Deny
			}
		}
		#endregion

		[Serializable]
		public class Parameter
		{
			[XmlText]
			public string Name;

			[XmlElement(ElementName = "Text")]
			public ModelLibraryLocalizedString[] Names;
            
			/// <summary>
			/// Picks from the Text elements with Name as the argument, calling GetLocalization on
			/// the array without a null check.
			/// </summary>
			[XmlIgnore]
			public string TranslatedName => this.Names.GetLocalization(Name);

            [XmlIgnore]
			private string id;
			[XmlAttribute]
			public string Id
			{
				get
				{
					// An explicit Id attribute wins. Otherwise a ConstructionParam other than None
					// supplies its enum name, and only then is the trimmed Name used, so " Length
					// " gives "Length". Name must therefore be set when neither of the first two
					// applies.
					if(id != null)
					{
						return id;
					}
					if (ConstructionParam == ConstructionParam.None)
					{
						return Name.Trim();
					}
					return ConstructionParam.ToString();
				}

				set { id = value; }
			}

			[XmlAttribute]
			public ConstructionParam ConstructionParam;

			/// <summary>
			/// Without attributes, a parameter ranges from 0 to 1 with default 0, two decimals,
			/// unit mm and Single scope.
			/// </summary>
			[XmlAttribute]
			public double Min;

			[XmlAttribute]
			public double Max = 1.0;

			[XmlAttribute]
			public int Decimals = 2;
            
			[XmlAttribute]
			public double Default;

			[XmlAttribute]
			public string Unit = "mm";

			[XmlAttribute]
			public ScopeType Scope = ScopeType.Single;

			public enum ScopeType
			{
				Single,
				Pair,
				All,
				Global
			}
		}

		// Used by both ControlPoint and Model
		public enum AxisType
		{
			/// <summary>
			/// Values are bit flags with X=1, Y=2 and Z=4, and every combination is named, so
			/// single axes are tested with &amp; as AxisVector and Scaling do.
			/// </summary>
			None = 0,
			X = 1,
			Y = 2,
			XY = 3,
			Z = 4,
			XZ = 5,
			YZ = 6,
			XYZ = 7
		}

		public enum JawType
		{
			/// <summary>
			/// Alignment treats None like Lower, because it only tests for Upper and Any.
			/// </summary>
			None,
			Upper,
			Lower,
			Any
		}
        /// <summary>
        /// Not serialized. It must be assigned before DisplayInformation or AttachmentDescription
        /// is read, since both pass it to GetLocalization, and ToString returns it when no display
        /// text exists.
        /// </summary>
        [XmlIgnore]
        public string Keyword { get; set; }
        
        public override string ToString()
        {
            // A null or empty localized name falls back to Keyword, which may itself be null.
            if(!string.IsNullOrEmpty(DisplayInformation))
            {
                return DisplayInformation;
            }
            return Keyword;
        }
        

        /// <summary>
        /// Type stays Line for every mask except None, which becomes None, and the mask then
        /// decides DirectionType. One axis gives Manual along that axis, and two axes give Plane
        /// with Direction set to the axis left out, so XY gives AxisZ. XYZ gives Free, and a
        /// missing Placement counts as XYZ.
        /// </summary>
        public FreeformSettings GetTranslationRestriction()
		{
			var settings = FreeformSettings.GetDefaultSettings();
			settings.type = FreeformType.Line;
            switch ((AxisType)(Placement?.Move ?? AxisType.XYZ))
            {
                case AxisType.None:
                    settings.type = FreeformType.None;
                    break;
                case AxisType.X:
                    settings.DirectionType = FreeformDirectionType.Manual;
                    settings.Direction = Vec3.AxisX;
                    break;
                case AxisType.Y:
                    settings.DirectionType = FreeformDirectionType.Manual;
                    settings.Direction = Vec3.AxisY;
                    break;
                case AxisType.Z:
                    settings.DirectionType = FreeformDirectionType.Manual;
                    settings.Direction = Vec3.AxisZ;
                    break;
                case AxisType.XY:
                    settings.DirectionType = FreeformDirectionType.Plane;
                    settings.Direction = Vec3.AxisZ;
                    break;
                case AxisType.XZ:
                    settings.DirectionType = FreeformDirectionType.Plane;
                    settings.Direction = Vec3.AxisY;
                    break;
                case AxisType.YZ:
                    settings.DirectionType = FreeformDirectionType.Plane;
                    settings.Direction = Vec3.AxisX;
                    break;
                case AxisType.XYZ:
                    settings.DirectionType = FreeformDirectionType.Free;
                    break;
            }
            return settings;
		}

		/// <summary>
		/// Type stays Radial for every mask except None. A single axis rotates about itself, and a
		/// two-axis mask is treated as rotation about the one axis it omits, so YZ and X both give
		/// AxisX. XYZ gives Free, and a missing Placement counts as XYZ.
		/// </summary>
		public FreeformSettings GetRotationRestriction()
		{
			var settings = FreeformSettings.GetDefaultSettings();
			settings.type = FreeformType.Radial;
            switch ((AxisType)(Placement?.Rotate ?? AxisType.XYZ))
            {
                case AxisType.None:
                    settings.type = FreeformType.None;
                    break;

                case AxisType.X:
                case AxisType.YZ:
                    settings.DirectionType = FreeformDirectionType.Manual;
                    settings.Direction = Vec3.AxisX;
                    break;

                case AxisType.Y:
                case AxisType.XZ:
                    settings.DirectionType = FreeformDirectionType.Manual;
                    settings.Direction = Vec3.AxisY;
                    break;

                case AxisType.XY:
                case AxisType.Z:
                    settings.DirectionType = FreeformDirectionType.Manual;
                    settings.Direction = Vec3.AxisZ;
                    break;
                case AxisType.XYZ:
                    settings.DirectionType = FreeformDirectionType.Free;
                    break;
            }
            return settings;
		}

	}
}
