/*
 * Loads, edits and saves a list of named visual setups stored as XML in the smiledesign library
 * folder. Setups are found by attribute tags. Committing a setup applies each of its targets, in
 * list order, to tooth parts of a jaw, and then hands its name/value meta entries to a
 * caller-supplied interpreter. Targets set only the properties they define, so later targets
 * override earlier ones for the same part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using DentalConfig;

namespace EvreNor.SmileDesign
{
	[XmlRoot("VisualSetupLibrary")]
	public class VisualSetupLibrary
	{
		[XmlArray("Setups")]
		public List<VisualSetup> Setups;

		public static VisualSetupLibrary Load()
		{
			string configFile = Config.ApplicationSettings.LibDir + @"\smiledesign\" + "VisualSetupLibrary.xml";

			if (!File.Exists(configFile))
			{
				// A missing file yields null rather than an empty library, so callers must check
				// for null.
				return null;
			}

			XmlSerializer deserializeObject = new XmlSerializer(typeof(VisualSetupLibrary));

			using (XmlTextReader reader = new XmlTextReader(configFile))
			{
				// Without a resolver, external DTDs and entities referenced by the file are not
				// fetched.
				reader.XmlResolver = null;

				VisualSetupLibrary libraryEntryList = deserializeObject.Deserialize(reader) as VisualSetupLibrary;

				if (libraryEntryList == null)
				{
					return null;
				}

				return libraryEntryList;
			}
		}

		public void Save()
		{
			string configFile = Config.ApplicationSettings.LibDir + @"\smiledesign\" + "VisualSetupLibrary.xml";

			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			// An empty prefix mapped to an empty namespace keeps the serializer from writing xsi
			// and xsd declarations on the root.
			ns.Add("", "");

			XmlSerializer serializer = new XmlSerializer(this.GetType());

			using (XmlTextWriter xmlWriter = new XmlTextWriter(configFile, Encoding.UTF8))
			{
				xmlWriter.Formatting = Formatting.Indented;
				xmlWriter.IndentChar = '\t';
				xmlWriter.Indentation = 1;

				serializer.Serialize(xmlWriter, this, ns);
			}
		}

		public void Add(VisualSetup setup)
		{
			if (Setups == null)
			{
				Setups = new List<VisualSetup>();
			}

			Setups.Add(setup);
		}

		public List<VisualSetup> GetSetupsByAttribute(string attribute)
		{
			List<VisualSetup> setups = new List<VisualSetup>();

			// Expects Setups to be set, either loaded from the file or created by Add. Matches are
			// returned in list order.
			foreach (VisualSetup setup in Setups)
			{
				if (setup.HasAttribute(attribute))
				{
					setups.Add(setup);
				}
			}

			return setups;
		}

		public VisualSetup GetSetupByAttribute(string attribute)
		{
			foreach (VisualSetup setup in Setups)
			{
				if (setup.HasAttribute(attribute))
				{
					return setup;
				}
			}

			return null;
		}

		public bool CommitSetupIfExists(string attribute, Scene scene, Jaw jaw, VisualSetup.MetaInterpreter metaInterpreter)
		{
			List<VisualSetup> setups = GetSetupsByAttribute(attribute);

			if (setups.Count == 0)
			{
				return false;
			}

			// When several setups carry the attribute, only the first in list order is committed.
			setups[0].commit(scene, jaw, metaInterpreter);
			return true;
		}

		[Serializable]
		public class VisualSetup
		{
			/// <summary>
			/// The element name selects the target subclass, so both kinds of target can be mixed
			/// in one Targets list and keep their order.
			/// </summary>
			[XmlArray("Targets")]
			[XmlArrayItem("TargetPartTypes", typeof(TargetPartTypes))]
			[XmlArrayItem("ExclusivePartTypes", typeof(ExclusivePartTypes))]
			public List<Target> Targets;

			[XmlArrayItem("MetaObject", typeof(MetaObject))]
			[XmlArray("Meta")]
			public List<MetaObject> Meta;

			[XmlArray("Attributes")]
			[XmlArrayItem("Attribute", typeof(string))]
			public HashSet<string> Attributes;

			public string Name { get; set; }

			public string Keyword { get; set; }

			/// <summary>
			/// Keyword takes precedence, and Name is translated only when Keyword is empty.
			/// </summary>
			public string DisplayName { get { return !string.IsNullOrEmpty(Keyword) ? ConfigBase.Translation[Keyword] : ConfigBase.Translation[Name]; } }

			public string Icon { get; set; }

			public delegate void MetaInterpreter(Scene scene, Jaw jaw, VisualSetup visualSetup, List<MetaObject> meta);

			public void commit(Scene scene, Jaw jaw, MetaInterpreter metaInterpreter)
			{
				foreach (Target target in Targets ?? new List<Target>())
				{
					target.commit(scene, jaw);
				}

				if (metaInterpreter != null)
				{
					// Meta may be null if the setup defines none. The interpreter runs after all
					// targets have been applied.
					metaInterpreter(scene, jaw, this, Meta);
				}
			}

			public void Add(Target target)
			{
				if (Targets == null)
				{
					Targets = new List<Target>();
				}

				Targets.Add(target);
			}

			public void Add(MetaObject meta)
			{
				if (Meta == null)
				{
					Meta = new List<MetaObject>();
				}

				Meta.Add(meta);
			}

			public void Set(string attribute, bool onOff)
			{
				if (Attributes == null)
				{
					Attributes = new HashSet<string>();
				}

				if (onOff)
				{
					Attributes.Add(attribute);
				}
				else
				{
					Attributes.Remove(attribute);
				}
			}

			public bool HasAttribute(string attribute)
			{
				if (Attributes == null)
				{
					return false;
				}

				return Attributes.Contains(attribute);
			}

			[Serializable]
			public abstract class Target
			{
				public bool?  Visible;
				public double?  Opacity;

				public double? FresnelFactor;
				public double? AmbienceSource;

				public string Diffuse;
				public string Specular;
				public string Ambient;
				public string Emissive;

				public abstract void commit(Scene scene, Jaw jaw);

				protected virtual void ApplyTo(ToothPart tp)
				{
					if (Visible != null)
					{
						// This is reached only when Visible has a value, so the part simply takes
						// that value.
						tp.Visible = Visible.GetValueOrDefault() && Visible.HasValue;
					}

					if (Opacity != null)
					{
						tp.Opacity = Opacity.Value;
					}

					if (FresnelFactor != null)
					{
						tp.SetRenderEffectParameter("fresnel_factor",  FresnelFactor.Value);

						// When the configuration setting is on, any Fresnel preview also clears
						// the part's freeform material permission.
						if (Config.ApplicationSettings.SmileDesignDisableFreeformColorIfPreviewUsed)
						{
							tp.RenderMaterial_FreeformingAllowed = null;
						}
					}

					if (AmbienceSource != null)
					{
						tp.SetRenderEffectParameter("ambience_source", AmbienceSource.Value);
					}

					// A missing or empty color string gives null, and GetValueOrDefault then keeps
					// the part's current color.
					tp.ColorDiffuse = GetColor(Diffuse, tp.Jaw).GetValueOrDefault(tp.ColorDiffuse);
					tp.ColorSpecular = GetColor(Specular, tp.Jaw).GetValueOrDefault(tp.ColorSpecular);
					tp.ColorAmbient = GetColor(Ambient, tp.Jaw).GetValueOrDefault(tp.ColorAmbient);
					tp.ColorEmissive = GetColor(Emissive, tp.Jaw).GetValueOrDefault(tp.ColorEmissive);
				}

				public static System.Drawing.Color? GetColor(string s, Jaw jaw)
				{
					if (string.IsNullOrEmpty(s))
					{
						return null;
					}

					// A leading '#' means an HTML color code, for example "#FF0000". Any other
					// string is treated as a name, first in the jaw's smile design colors and then
					// in the global color parameters.
					if (s[0] == '#')
					{
						return System.Drawing.ColorTranslator.FromHtml(s);
					}

					if ((jaw != null) &&
						(jaw.smileDesignSettings != null) &&
						(jaw.smileDesignSettings.colors != null) &&
						jaw.smileDesignSettings.colors.ContainsKey(s))
					{
						return jaw.smileDesignSettings.colors[s];
					}

					return Config.ColorParams.GetColor(s);
				}
			}

			[Serializable]
			public abstract class CollectionTarget : Target
			{
				[XmlArray("Types")]
				[XmlArrayItem("Type", typeof(string))]
				public List<string> Types;

				public ToothPartTypeCollection GetPartTypes()
				{
					ToothPartTypeCollection partTypes = new ToothPartTypeCollection();

					// Names are matched without regard to case. Unknown names are skipped
					// silently. Types must be non-null.
					foreach (string type in Types)
					{
						ToothPartType partType;

						if (Enum.TryParse(type, true, out partType))
						{
							partTypes.Add(partType);
						}
					}

					return partTypes;
				}

				public void Add(ToothPartType type)
				{
					if (Types == null)
					{
						Types = new List<string>();
					}

					// Stored as the enum name, so GetPartTypes parses it back to the same value.
					Types.Add(type.ToString());
				}
			}

			[Serializable]
			public class TargetPartTypes : CollectionTarget
			{
				public override void commit(Scene scene, Jaw jaw)
				{
					ToothPartTypeCollection colorTypes = GetPartTypes();

					foreach (ToothPart tp in jaw.AllPartsOfType(colorTypes))
					{
						ApplyTo(tp);
					}
				}
			}

			[Serializable]
			public class ExclusivePartTypes : CollectionTarget
			{
				public override void commit(Scene scene, Jaw jaw)
				{
					ToothPartTypeCollection partTypeExclude = GetPartTypes();

					foreach (ToothPart tp in jaw.AllParts)
					{
						// Applies to every part of the jaw except the listed types. An empty list
						// therefore affects all parts.
						if (partTypeExclude.Contains(tp.PartType) == false)
						{
							ApplyTo(tp);
						}
					}
				}
			}

			public class MetaObject
			{
				public string Name { get; set; }

				public string Value { get; set; }
			}
		}
	}
}
