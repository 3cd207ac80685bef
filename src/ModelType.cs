/*
 * Holds an XML-serializable description of a model type and converts older library entries into
 * it. Most members are public fields whose XML shape is set by attributes, grouped with nested
 * types for planes, meshes, jaw curves, drill holes, construction parameters and attachments. The
 * constructor that takes a ModelBuilderLibraryEntry first builds an upper and a lower translation
 * stack in GetLegacyPlateOffset. It then passes those same two arrays to the bottom planes, mesh
 * resources, jaw curves and drill info. Bottom-plane visibility is set first and then only
 * switched off by later steps: base-plate files, and meshes that hide the base plate.
 */
#region --- Using directives ---

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

using DentalBaseDotNet;

using welnodor;
using DentalConfig;

#endregion

namespace EvreNor
{
	/// <summary>
	/// Each field with a DefaultValue also has a matching initializer, so a value equal to the
	/// default that XmlSerializer leaves out on write comes back the same after reading.
	/// </summary>
	[Serializable, GenerateXmlSerializerIgnore]
	public class ModelType
	{
		[XmlAttribute]
		[DefaultValue(null)]
		public string Id;

		[XmlElement(ElementName = "AttachmentDescription")]
		public ModelLibraryLocalizedString[] AttachmentDescriptionList;

		[XmlElement(ElementName = "DisplayInformation")]
		public ModelLibraryLocalizedString[] DisplayInformationList;

		/// <summary>
		/// Keyword is not serialized, so after loading from XML it stays null until someone assigns
		/// it, and the localized lookups below receive null.
		/// </summary>
		[XmlIgnore]
		public string Keyword;

		[XmlIgnore]
		public string Supplier;

		[XmlIgnore]
		public string DisplayInformation
		{
			// The lookup is called on the list without a null check, unlike ToString, which checks
			// DisplayInformationList first.
			get { return DisplayInformationList.GetLocalization(Keyword); }
		}

		[XmlIgnore]
		public string AttachmentDescription
		{
			get { return AttachmentDescriptionList.GetLocalization(Keyword); }
		}

		[XmlAttribute]
		public ClassType Class;

		[XmlAttribute]
		[DefaultValue(AntagonistType.Undefined)]
		public AntagonistType AntagonistType;

		[XmlAttribute]
		public string ArticulatorAlignmentType;

		[XmlAttribute]
		[DefaultValue(DieStyles.Classic)]
		public DieStyles DieStyle = DieStyles.Classic;

		[XmlAttribute]
		[DefaultValue(GingivaStyles.Classic)]
		public GingivaStyles GingivaStyle = GingivaStyles.Classic;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool SeparableDies = true;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool ImplantSupport = true;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool PrinterPresetsAvailable = true;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool AdditiveTextAvailable = true;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool SubtractiveTextAvailable = true;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool PinsAreOptional;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool ModelIsInArticulatorCoordinateSystem;

		/// <summary>
		/// With no XmlAttribute here, this is written as a child element rather than an attribute.
		/// </summary>
		[DefaultValue(20)]
		public double CutRectangleWidth = 20.0;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool WaxupModel;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool AllowCutInPreparationInterior;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool DisableCutTilting;

		[XmlAttribute]
		[DefaultValue(true)]
		public bool UnlistedAttachmentsAvailable = true;

		[XmlAttribute]
		[DefaultValue(false)]
		public bool UseExactPinMesh;

		[XmlIgnore]
		public string FullDirectoryName;

		/// <summary>
		/// With no DefaultValue, this element is written even when it is zero.
		/// </summary>
		public double MinRequiredPrepPlateDist;

		[XmlElement(ElementName = "BottomPlaneUpperJaw")]
		public PlaneDefinition BottomPlaneUpper;

		[XmlElement(ElementName = "BottomPlaneLowerJaw")]
		public PlaneDefinition BottomPlaneLower;

		public PlaneDefinition OcclusalPlane;

		[XmlElement(ElementName = "MeshResource")]
		public MeshResource[] MeshResources;

		[XmlElement(ElementName = "JawCurveUpperJaw")]
		public JawCurveType JawCurveUpper;

		[XmlElement(ElementName = "JawCurveLowerJaw")]
		public JawCurveType JawCurveLower;

		[XmlElement(ElementName = "DrillInfoUpperJaw")]
		public DrillInfo DrillInfoUpper;

		[XmlElement(ElementName = "DrillInfoLowerJaw")]
		public DrillInfo DrillInfoLower;

		[XmlElement(ElementName = "ConstructionParameter")]
		public ConstructionParamDefinition[] ConstructionParams;

		[XmlElement(ElementName = "Attachment")]
		public Attachment[] Attachments;

		[XmlElement(ElementName = "TextAttachment")]
		public TextAttachment[] TextAttachments;

		public bool IsPlatedType
		{
			// Both Plated and SparsePlated count as plated, so code testing this treats sparse
			// plates like full plates.
			get { return Class == ClassType.Plated || Class == ClassType.SparsePlated; }
		}

		#region Conversion Helpers

		/// <summary>
		/// Builds the translation stack for one jaw from three cases. With no base-plate file, the
		/// stack is the optional bounding-planes center plus a z of ±0.5 tied to the "modelheight"
		/// parameter. With a base plate and plate offset params, it is the intercept plus the slope
		/// tied to "modelheight". Otherwise it is a fixed z of ModelHeight/2 plus ±0.5 tied to
		/// "modelheight". For example, with ModelHeight 20 and no offsets, both jaws get z=10
		/// first, then upper +0.5 and lower −0.5.
		/// </summary>
		private static Translation[] GetLegacyPlateOffset(ModelBuilderLibraryEntry legacy, bool upper)
		{
			List<Translation> translations = new List<Translation>();

			// PlateOffsetParams is a nullable struct, so po is null when the chosen jaw has no
			// offset data.
			ModelBuilderLibraryEntry.PlateOffsetParams? po = upper ? legacy.UpperPlateOffset : legacy.LowerPlateOffset;
			
			if((legacy.BasePlateFilename == null))
            {
				if (legacy.BoundingPlanesCenter != null)
					translations.Add(new Translation(legacy.BoundingPlanesCenter.Value));

				// translate by half the height
				translations.Add(new Translation() { z = upper ? 0.5 : -0.5, ParameterRef = "modelheight" });

			}else if(po != null)
			{
				// translate by plate offset
				translations.Add(new Translation(po.Value.Intercept));

				translations.Add(new Translation(po.Value.Slope) { ParameterRef = "modelheight" });
			}else
			{
				// translate by half the height
				translations.Add(new Translation() { z = legacy.ModelHeight * 0.5 });

				// translate by half the height
				translations.Add(new Translation() { z = upper ? 0.5 : -0.5, ParameterRef = "modelheight" });
			}

			return translations.ToArray();
		}

		public ModelType() { }

		public ModelType(ModelBuilderLibraryEntry legacy)
		{
			this.Keyword = legacy.Keyword;
			this.Supplier = legacy.Supplier;

			// Convert
			this.DisplayInformationList = ModelLibraryLocalizedString.FromLegacy(legacy.DisplayInformation);
			// Both arrays are built once, and the same references are stored in several objects.
			// Changing a Translation inside one of them changes it for the planes, meshes, curves
			// and drill info together.
			Translation[] upper_translations = GetLegacyPlateOffset(legacy, true);
			Translation[] lower_translations = GetLegacyPlateOffset(legacy, false);

			// Attachments
			if((legacy.EnforcedAttachments != null && legacy.EnforcedAttachments.Count > 0) || (legacy.AllowedAttachments != null && legacy.AllowedAttachments.Count > 0))
			{
				List<Attachment> attachments = new List<Attachment>();

				if(legacy.EnforcedAttachments != null)
				{
					foreach(var att in legacy.EnforcedAttachments)
					{
						// Enforced attachments become global and cannot be modified.
						Attachment a = new Attachment() { AttachmentType = att, Relation = Attachment.RelationType.Global, Modifiable = false };
						attachments.Add(a);
					}
				}

				if(legacy.AllowedAttachments != null)
				{
					// A non-null allowed list switches off unlisted attachments, even when it is
					// empty and only the enforced list has entries.
					this.UnlistedAttachmentsAvailable = false;
					foreach(var att in legacy.AllowedAttachments)
					{
						Attachment a = new Attachment() { AttachmentType = att };
						attachments.Add(a);
					}
				}

				this.Attachments = attachments.ToArray();
			}
			// Properties
			this.UseExactPinMesh = legacy.UseExactPinMesh.GetValueOrDefault(false);
			// Maps the legacy entry to Plateless, Plated or SparsePlated only; None, Quick and
			// Preop never come from this conversion.
			this.Class = legacy.IsPlatedType ? (legacy.SparsePlateCoverage.GetValueOrDefault(false) ? ClassType.SparsePlated : ClassType.Plated) : ClassType.Plateless;
			// Converts by member name, so Enum.Parse throws if the legacy style name is not a
			// member of DieStyles; the same holds for GingivaStyles on the next line.
			this.DieStyle = (DieStyles)Enum.Parse(typeof(DieStyles), legacy.DieStyle.ToString());
			this.GingivaStyle = (GingivaStyles)Enum.Parse(typeof(GingivaStyles), legacy.GingivaStyle.ToString());
			// SeparableDies is the inverse of the special-case flag, and a missing flag gives
			// true.
			this.SeparableDies = !(legacy.SpecialCaseNoStumpHolesType1.GetValueOrDefault(false));
			this.ImplantSupport = legacy.ImplantSupport.GetValueOrDefault(true);
			this.AntagonistType = legacy.AntagonistType;
			this.ArticulatorAlignmentType = legacy.ArticulatorAlignmentType;
			this.PrinterPresetsAvailable = legacy.PrinterPresetsAvailable;
			this.AdditiveTextAvailable = legacy.AllowAdditiveText.GetValueOrDefault(true);
			this.SubtractiveTextAvailable = legacy.AllowSubtractiveText.GetValueOrDefault(true);
			this.PrinterPresetsAvailable = legacy.PrinterPresetsAvailable;
			this.AdditiveTextAvailable = legacy.AllowAdditiveText.GetValueOrDefault(true);
			this.SubtractiveTextAvailable = legacy.AllowSubtractiveText.GetValueOrDefault(true);
			this.PinsAreOptional = legacy.PinsAreOptional;
			this.ModelIsInArticulatorCoordinateSystem = legacy.ModelIsInArticulatorCoordinateSystem;
			this.WaxupModel = legacy.WaxupModel.GetValueOrDefault(false);
			this.AllowCutInPreparationInterior = legacy.AllowCutInPreparationInterior.GetValueOrDefault(false);
			this.CutRectangleWidth = legacy.CutRectangleWidth;
			this.DisableCutTilting = legacy.DisableCutTilting.GetValueOrDefault(false);

			// Bounding Planes
			this.BottomPlaneUpper = new PlaneDefinition(upper_translations);
			this.BottomPlaneLower = new PlaneDefinition(lower_translations);
			// Planes start visible only for plateless entries that do not ask to hide them. The
			// steps below can hide them but never show them again.
			this.BottomPlaneLower.Visible = this.BottomPlaneUpper.Visible = !legacy.IsPlatedType && !legacy.HideBoundingPlanes.GetValueOrDefault(false);
			this.MinRequiredPrepPlateDist = legacy.MinRequiredPrepPlateDist;

			if (legacy.OcclusalPlane != null)
			{
				this.OcclusalPlane = new PlaneDefinition();
				this.OcclusalPlane.Visible = false;
				Vec3? upper_center = legacy.UpperPlateOffset?.Intercept;
				Vec3? lower_center = legacy.LowerPlateOffset?.Intercept;
				// Picks the center in order: BoundingPlanesCenter first, then the mean of both
				// intercepts, then either intercept alone, then zero. The lifted + and / give null
				// when either intercept is null, which lets the chain fall through. For example,
				// intercepts (0,0,10) and (0,0,−10) give (0,0,0), which is then projected onto the
				// legacy plane.
				Vec3 center = legacy.BoundingPlanesCenter ?? ((upper_center + lower_center) / 2) ?? upper_center ?? lower_center ?? Vec3.Zero;
				this.OcclusalPlane.Translations = new Translation[]
				{
					new Translation(legacy.OcclusalPlane.Value.projectPoint(center))
				};
			}

			// Resources
			var resources = new List<MeshResource>();

			// One shared base-plate file serves both jaws. The lower copy is added first, then the
			// upper one, which is mirrored, and both bottom planes are hidden.
			if (legacy.BasePlateFilename != null)
			{
				resources.Add(new MeshResource(legacy, legacy.BasePlateFilename, ToothPartType.ModelBasePlate, lower_translations, false));
				resources.Add(new MeshResource(legacy, legacy.BasePlateFilename, ToothPartType.ModelBasePlate, upper_translations, true));
				resources.Last().Flip = MeshResource.FlipMode.Mirror;
				this.BottomPlaneLower.Visible = this.BottomPlaneUpper.Visible = false;
			}

			// A jaw-specific base-plate file hides only that jaw's bottom plane.
			if (legacy.UpperBasePlateFilename != null)
			{
				resources.Add(new MeshResource(legacy, legacy.UpperBasePlateFilename, ToothPartType.ModelBasePlate, upper_translations, true));
				this.BottomPlaneUpper.Visible = false;
			}

			if (legacy.LowerBasePlateFilename != null)
			{
				resources.Add(new MeshResource(legacy, legacy.LowerBasePlateFilename, ToothPartType.ModelBasePlate, lower_translations, false));
				this.BottomPlaneLower.Visible = false;
			}

			// A shared pins file takes precedence. Per-jaw pin files are used only when both are
			// given, so a single one alone adds no pins, and pins never change plane visibility.
			if (legacy.PinsFilename != null)
			{
				resources.Add(new MeshResource(legacy, legacy.PinsFilename, ToothPartType.ModelBasePlatePins, lower_translations, false));
				resources.Add(new MeshResource(legacy, legacy.PinsFilename, ToothPartType.ModelBasePlatePins, upper_translations, true));
				resources.Last().Flip = MeshResource.FlipMode.Mirror;
			}
			else if (legacy.UpperPinsFilename != null && legacy.LowerPinsFilename != null)
			{
				resources.Add(new MeshResource(legacy, legacy.LowerPinsFilename, ToothPartType.ModelBasePlatePins, lower_translations, false));

				resources.Add(new MeshResource(legacy, legacy.UpperPinsFilename, ToothPartType.ModelBasePlatePins, upper_translations, true));
			}

			if (legacy.VisualizationMeshes != null)
			{
				foreach (var v in legacy.VisualizationMeshes)
				{
					// A mesh tied to both jaws, or to the bottom, is split into two resources.
					// RelativeToJaw on the legacy mesh is set in turn so the constructor picks
					// each jaw's translations, and the upper copy is mirrored.
					if (v.RelativeToJaw == ModelBuilderLibraryEntry.JawReferences.Both || v.RelativeToBottom.GetValueOrDefault(false))
					{
						v.RelativeToJaw = ModelBuilderLibraryEntry.JawReferences.Upper;
						var up = new MeshResource(v, upper_translations, lower_translations);


						v.RelativeToJaw = ModelBuilderLibraryEntry.JawReferences.Lower;
						var lo = new MeshResource(v, upper_translations, lower_translations);


						// The field is reset to Both even if it held Upper or Lower before. The
						// hide check below reads it, so a split mesh that hides the base plate
						// hides it on both jaws.
						v.RelativeToJaw = ModelBuilderLibraryEntry.JawReferences.Both;
						up.Flip = MeshResource.FlipMode.Mirror;
						resources.Add(up);
						resources.Add(lo);

					}
					else
					{
						resources.Add(new MeshResource(v, upper_translations, lower_translations));
					}

					// HidesBasePlane
					if(v.HidesBasePlate.GetValueOrDefault(false))
					{
						// A mesh with jaw reference None sets neither flag, so it hides nothing.
						bool up = (v.RelativeToJaw == ModelBuilderLibraryEntry.JawReferences.Upper || v.RelativeToJaw == ModelBuilderLibraryEntry.JawReferences.Both);
						bool lo = (v.RelativeToJaw == ModelBuilderLibraryEntry.JawReferences.Lower || v.RelativeToJaw == ModelBuilderLibraryEntry.JawReferences.Both);

						if (up)
							BottomPlaneUpper.Visible = false;

						if (lo)
							BottomPlaneLower.Visible = false;

						// Scans every resource added so far, including the base plates and pins
						// added before this loop, but turns off only base-plate and pin parts on
						// the affected jaws.
						foreach (var r in resources)
						{
							if(r.PartType == ToothPartType.ModelBasePlate || r.PartType == ToothPartType.ModelBasePlatePins)
							{
								if ((up && r.Jaw == JawType.Upper) || (lo && r.Jaw == JawType.Lower))
									r.Visible = false;
							}
						}
					}
				}
			}

			// An empty list becomes null, so no MeshResource elements are written.
			this.MeshResources = resources.Count > 0 ? resources.ToArray() : null;

			// Jaw Curve
			if (legacy.JawCurveControlPoints != null && legacy.JawCurveControlPoints.Count > 0)
			{
				// Both curves receive separate copies of the same control points; the jaws differ
				// only in their translations, because the points are not mirrored.
				this.JawCurveUpper = new JawCurveType(legacy.JawCurveControlPoints, upper_translations);
				this.JawCurveLower = new JawCurveType(legacy.JawCurveControlPoints, lower_translations);
			}

			// Drill Holes
			if (legacy.DrillInfoList != null && legacy.DrillInfoList.Count > 0)
			{
				// Only the upper drill holes have their z coordinates negated; the lower ones keep
				// the legacy values.
				this.DrillInfoUpper = new DrillInfo(legacy.DrillInfoList, upper_translations, true);
				this.DrillInfoLower = new DrillInfo(legacy.DrillInfoList, lower_translations, false);
			}

			// Construction Params
			if(legacy.ConstructionParameters != null && legacy.ConstructionParameters.Count > 0)
			{
				this.ConstructionParams = legacy.ConstructionParameters.Select(cp => new ConstructionParamDefinition(cp)).ToArray();
			}
		}

		#endregion

		public override string ToString()
		{
			// Falls back to Keyword when no localized display list exists.
			if (DisplayInformationList != null)
				return DisplayInformation;

			return Keyword;
		}

		/// <summary>
		/// Values outside Plateless, Plated and SparsePlated can come only from XML or other
		/// assignments.
		/// </summary>
		public enum ClassType
		{
			None,
			Plateless,
			Plated,
			SparsePlated,
			Quick,
			Preop,
		}

		public enum DieStyles
		{
			None,
			Classic,
			Wedge,
			Prismatic,
		}

		public enum GingivaStyles
		{
			None,
			Classic,
			Flat,
		}

		public enum JawType
		{
			None,
			Upper,
			Lower,
			Any
		}

		#region Subtypes

		/// <summary>
		/// One translation step, written as x, y and z elements, with an optional ParameterRef
		/// attribute naming a parameter that the step is tied to.
		/// </summary>
		[Serializable]
		public class Translation
		{
			/// <summary>
			/// An attribute on a multi-field declaration applies to each of x, y and z, so any zero
			/// component is left out of the XML.
			/// </summary>
			[DefaultValue(0.0)]
			public double x, y, z;

			[XmlAttribute]
			public string ParameterRef;

			/// <summary>
			/// Direction is only a Vec3 view of the three fields; XmlIgnore keeps the same data
			/// from being written twice.
			/// </summary>
			[XmlIgnore]
			public Vec3 Direction { get => new Vec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }

			public Translation()
			{
			}
			public Translation(Vec3 d)
			{
				Direction = d;
			}
		}

		[Serializable]
		public class PlaneDefinition
		{
			[XmlAttribute]
			public string Id;

			/// <summary>
			/// SizeX and SizeY have no DefaultValue, so they are always written, with 100 as the
			/// value when nothing is set.
			/// </summary>
			[XmlAttribute]
			public double SizeX = 100.0;

			[XmlAttribute]
			public double SizeY = 100.0;

			[XmlAttribute]
			[DefaultValue(true)]
			public bool Visible = true;

			[XmlElement(ElementName = "Material", Namespace = "http://welnodor.com/config/color")]
			public ColorDefinition Material;

			[XmlElement(ElementName = "Translate")]
			public Translation[] Translations;

			[XmlAttribute]
			[DefaultValue(false)]
			public bool AutoExtend;

			[XmlAttribute]
			[DefaultValue(0.0)]
			public double AutoExtendScanSpacing;

			[XmlAttribute]
			[DefaultValue(0.0)]
			public double AutoExtendImplantSpacing;

			[XmlAttribute]
			[DefaultValue(0.0)]
			public double AutoExtendPreparationSpacing;

			[XmlAttribute]
			[DefaultValue(true)]
			public bool StippleTransparency = true;

			public PlaneDefinition()
			{
			}
			public PlaneDefinition(Translation[] translations)
			{
				Translations = translations;
			}
		}

		[Serializable]
		public class MeshResource
		{
			public enum FlipMode
			{
				Off,
				Mirror,
				Rotate
			}

			[XmlAttribute]
			public ToothPartType PartType;

			[XmlAttribute]
			[DefaultValue(JawType.None)]
			public JawType Jaw;

			[XmlAttribute]
			[DefaultValue(FlipMode.Off)]
			public FlipMode Flip;

			[XmlAttribute]
			[DefaultValue(false)]
			public bool StippleTransparency;

			public string FileName;
			public string TextureFileName;

			[XmlElement(ElementName = "Translate")]
			public Translation[] Translations;

			[XmlElement(ElementName = "Material", Namespace = "http://welnodor.com/config/color")]
			public ColorDefinition Material;

			[XmlAttribute]
			[DefaultValue(false)]
			public bool AutoHide;

			[XmlAttribute]
			[DefaultValue(false)]
			public bool FlatShading;

			[XmlAttribute]
			[DefaultValue(0)]
			public int FlatShadingParameter;

			[XmlAttribute]
			[DefaultValue(false)]
			public bool SaveModelInMeshResourceCoordinates;

			[XmlAttribute]
			[DefaultValue(true)]
			public bool Persistent = true;

			[XmlAttribute]
			[DefaultValue(MouseColliderState.Searchable)]
			public MouseColliderState MouseCollider = MouseColliderState.Searchable;

			[XmlAttribute]
			[DefaultValue(true)]
			public bool Visible = true;

			public MeshResource()
			{
			}
			/// <summary>
			/// Used for base plates and pins: it sets the jaw from the upper flag, a shape mouse
			/// collider, and flat shading with parameter 1.
			/// </summary>
			public MeshResource(ModelBuilderLibraryEntry legacy, string filename, ToothPartType parttype, Translation[] translations, bool upper)
			{
				this.FileName = filename;
				this.PartType = parttype;
				this.Jaw = upper ? JawType.Upper : JawType.Lower;
				this.MouseCollider = MouseColliderState.Shape;
				this.FlatShading = true;
				this.FlatShadingParameter = 1;

				this.Translations = translations;
			}

			public MeshResource(ModelBuilderLibraryEntry.VisualizationMesh legacy, Translation[] translations_upper, Translation[] translations_lower)
			{
				// SpatiallyBounding wins over BaseShapeDefining; with neither set, the mesh is a
				// generic visualization.
				this.PartType = legacy.SpatiallyBounding.GetValueOrDefault(false) ? ToothPartType.BoundingRegion : (legacy.BaseShapeDefining.GetValueOrDefault(false) ? ToothPartType.ModelBasePlateDesign : ToothPartType.GenericVisualization);
				this.FileName = legacy.FileName;
				this.TextureFileName = legacy.TextureFileName;
				this.Material = legacy.Material;
				this.StippleTransparency = legacy.StippleTransparency.GetValueOrDefault(false);
				// This relies on PartType already being assigned above: non-generic meshes are
				// persistent by default, and generic ones are not.
				this.Persistent = legacy.Persistent.GetValueOrDefault(PartType != ToothPartType.GenericVisualization);
				this.FlatShading = legacy.UseFlatShading.GetValueOrDefault(false);
				this.MouseCollider = MouseColliderState.Searchable;
				this.AutoHide = legacy.AutoHide.GetValueOrDefault(false);
				this.SaveModelInMeshResourceCoordinates = legacy.SaveModelInMeshResourceCoordinates.GetValueOrDefault(false);

				// Only the Upper and Lower cases assign translations. None, Both and any unmatched
				// value leave Translations null, and an unmatched value also leaves Jaw at None.
				switch (legacy.RelativeToJaw)
				{
					case ModelBuilderLibraryEntry.JawReferences.None:
						this.Jaw = JawType.None;
						break;
					case ModelBuilderLibraryEntry.JawReferences.Both:
						this.Jaw = JawType.Any;
						break;
					case ModelBuilderLibraryEntry.JawReferences.Upper:
						this.Jaw = JawType.Upper;
						this.Translations = translations_upper;
						break;
					case ModelBuilderLibraryEntry.JawReferences.Lower:
						this.Jaw = JawType.Lower;
						this.Translations = translations_lower;
						break;
				}
			}
		}

		[Serializable]
		public class JawCurveType
		{
			[XmlElement("Point")]
			public Vec3[] Points;

			[XmlElement(ElementName = "Translate")]
			public Translation[] Translations;

			public JawCurveType()
			{
			}
			public JawCurveType(List<Vec3> legacy, Translation[] translations)
			{
				Points = legacy.ToArray();
				Translations = translations;
			}
		}

		[Serializable]
		public class DrillInfo
		{
			[Serializable]
			public class DrillHole
			{
				[XmlAttribute]
				public string Id;

				[XmlAttribute]
				public string Keyword;

				[XmlAttribute]
				public float Diameter;

				public Vec3 Start;
				public Vec3 End;

				public DrillHole()
				{

				}
				/// <summary>
				/// Vec3 is a value type, because it is used with Nullable on the occlusal plane, so
				/// Start and End are copies. Flipping them leaves the legacy list unchanged for the
				/// lower jaw's DrillInfo; a start z of 5 becomes −5.
				/// </summary>
				public DrillHole(ModelBuilderLibraryEntry.DrillInfo legacy, bool flip)
				{
					Keyword = legacy.Keyword;
					Diameter = legacy.Diameter;
					Start = legacy.Start;
					End = legacy.End;

					if(flip)
					{
						Start.z = -Start.z;
						End.z = -End.z;
					}
				}
			}

			[XmlElement(ElementName = "DrillHole")]
			public DrillHole[] DrillHoles;

			[XmlElement(ElementName = "Translate")]
			public Translation[] Translations;

			public DrillInfo()
			{
			}
			public DrillInfo(List<ModelBuilderLibraryEntry.DrillInfo> legacy, Translation[] translations, bool flip)
			{
				DrillHoles = legacy.Select(di => new DrillHole(di, flip)).ToArray();
				Translations = translations;
			}
		}

		[Serializable]
		public class ConstructionParamDefinition
		{
			public ConstructionParam Type;
			public double? Value;
			public double? MinValue;
			public double? MaxValue;

			[XmlIgnore]
			public bool ValueSpecified => Value != null;
			[XmlIgnore]
			public bool MinValueSpecified => MinValue != null;
			[XmlIgnore]
			public bool MaxValueSpecified => MaxValue != null;

			public ConstructionParamDefinition()
			{
			}
			public ConstructionParamDefinition(ModelBuilderLibraryEntry.ConstructionParamValues legacy)
			{
				Type = legacy.Param;
				Value = legacy.DefaultValue;
				MinValue = legacy.MinValue;
				MaxValue = legacy.MaxValue;
			}
		}

		/// <summary>
		/// One attachment reference, written with the short attribute names Ref and Rel. Modifiable
		/// and Available default to true, and the legacy conversion clears Modifiable only for
		/// enforced attachments.
		/// </summary>
		[Serializable]
		public class Attachment
		{
			public enum RelationType
			{
				None,
				Global,
				Support,
				Perimeter,
				Die,
				Implant
			}

			[XmlAttribute(AttributeName = "Ref")]
			public string AttachmentType;

			[DefaultValue(JawType.None)]
			[XmlAttribute]
			public JawType Jaw;

			[DefaultValue(RelationType.None)]
			[XmlAttribute(AttributeName = "Rel")]
			public RelationType Relation;

			[XmlAttribute]
			public string Separation;

			[XmlElement(ElementName = "Translate")]
			public Translation[] Translations;

			[XmlAttribute]
			[DefaultValue(true)]
			public bool Modifiable = true;

			[XmlAttribute]
			[DefaultValue(true)]
			public bool Available = true;
		}

		[Serializable]
		public class TextAttachment
		{
			public enum MethodType
			{
				Additive,
				Subtractive
			}

			/// <summary>
			/// The format string is the element's text content rather than an attribute.
			/// </summary>
			[XmlText]
			public string Format;

			[XmlAttribute]
			public string Font;

			[XmlAttribute]
			[DefaultValue(MethodType.Additive)]
			public MethodType Method;

			[XmlAttribute]
			[DefaultValue(false)]
			public bool Bold;

			[XmlAttribute]
			[DefaultValue(false)]
			public bool Italic;

			[XmlAttribute]
			[DefaultValue(JawType.Any)]
			public JawType Jaw = JawType.Any;

			/// <summary>
			/// Size and Thickness have no DefaultValue, so they are always written, with 2.0 and
			/// 0.5 when unchanged.
			/// </summary>
			[XmlAttribute]
			public double Size = 2.0;

			[XmlAttribute]
			public double Thickness = 0.5;
		}

		#endregion
	}
}
