/*
 * Validates and completes each model plate library entry using the directory of the config file it
 * was read from. PostLoad first checks that the single and the upper/lower baseplate and pins
 * settings are not mixed, and that every named file exists in that directory. It then checks the
 * jaw curve and the visualization mesh options, and finally fills in any missing display text,
 * keyword and height limits. All checks run before any defaults are filled in, so an entry that
 * fails a check has had only FullDirectoryName set.
 */
using System;
using System.IO;

using DentalConfig;

namespace EvreNor
{
	public class ModelBuilderLibrary : ModelLibrary<ModelBuilderLibraryEntry>
	{
		/// <summary>
		/// The constructor is protected, so code outside subclasses reaches the library only
		/// through SingleInstance.
		/// </summary>
		protected ModelBuilderLibrary() : base(@"\modelcreator\plates\", "ModelBuilderLibrary")
		{
		}

		//------------------------------------------------------------------------------------------------------------------------------------------------
		// singleton code

		private static readonly Lazy<ModelBuilderLibrary> _modelBuilderLibrary = new Lazy<ModelBuilderLibrary>(() =>
		{
			// The true argument makes Lazy thread-safe, so concurrent first reads of
			// SingleInstance still construct only one library.
			return new ModelBuilderLibrary();
        }, true);

		public static ModelBuilderLibrary SingleInstance
		{
			get { return _modelBuilderLibrary.Value; }
		}

		//-----------------------------------------------------------------------------------------------

		public override void PostLoad(ModelBuilderLibraryEntry entry, string configFile)
		{
			// Every file check below resolves names against this directory with a backslash join,
			// so file names are expected to be relative to the config file.
			entry.FullDirectoryName = Path.GetDirectoryName(configFile);
			var info                = new DirectoryInfo(entry.FullDirectoryName);

			// check see baseplate and pins description file

			if (!string.IsNullOrEmpty(entry.BasePlateFilename))
			{
				// A single BasePlateFilename excludes the per-jaw pair. Setting the single name
				// together with either upper or lower is rejected.
				if ((!string.IsNullOrEmpty(entry.UpperBasePlateFilename)) ||
					(!string.IsNullOrEmpty(entry.LowerBasePlateFilename)))
				{
					throw new Exception("Both BasePlateFilename and UpperBasePlateFilename/LowerBasePlateFilename given");
				}
			}

			if (!string.IsNullOrEmpty(entry.PinsFilename))
			{
				if ((!string.IsNullOrEmpty(entry.UpperPinsFilename)) ||
					(!string.IsNullOrEmpty(entry.LowerPinsFilename)))
				{
					throw new Exception("Both PinsFilename and UpperPinsFilename/LowerPinsFilename given");
				}
			}

			// XOR of the two emptiness tests is true when exactly one is given. For example, Upper
			// "u.stl" with Lower empty gives false ^ true, so it throws.
			if (string.IsNullOrEmpty(entry.UpperBasePlateFilename) ^ string.IsNullOrEmpty(entry.LowerBasePlateFilename))
			{
				throw new Exception("UpperBasePlateFilename/LowerBasePlateFilename must be either both specified or none of them");
			}

			if ((!string.IsNullOrEmpty(entry.BasePlateFilename)) && !File.Exists(entry.FullDirectoryName + @"\" + entry.BasePlateFilename))
			{
				throw new Exception("BasePlateFilename missing: " + entry.BasePlateFilename);
			}

			if ((!string.IsNullOrEmpty(entry.PinsFilename)) && !File.Exists(entry.FullDirectoryName + @"\" + entry.PinsFilename))
			{
				throw new Exception("PinsFilename missing: " + entry.PinsFilename);
			}

			if ((!string.IsNullOrEmpty(entry.UpperBasePlateFilename)) && !File.Exists(entry.FullDirectoryName + @"\" + entry.UpperBasePlateFilename))
			{
				throw new Exception("UpperBasePlateFilename missing: " + entry.UpperBasePlateFilename);
			}

			if ((!string.IsNullOrEmpty(entry.UpperPinsFilename)) && !File.Exists(entry.FullDirectoryName + @"\" + entry.UpperPinsFilename))
			{
				throw new Exception("UpperPinsFilename missing: " + entry.UpperPinsFilename);
			}

			if ((!string.IsNullOrEmpty(entry.LowerBasePlateFilename)) && !File.Exists(entry.FullDirectoryName + @"\" + entry.LowerBasePlateFilename))
			{
				throw new Exception("LowerBasePlateFilename missing: " + entry.LowerBasePlateFilename);
			}

			if ((!string.IsNullOrEmpty(entry.LowerPinsFilename)) && !File.Exists(entry.FullDirectoryName + @"\" + entry.LowerPinsFilename))
			{
				throw new Exception("LowerPinsFilename missing: " + entry.LowerPinsFilename);
			}

			if (!string.IsNullOrEmpty(entry.BasePlateFilename))
			{
				// The jaw curve is required only for the single-baseplate form, and it must have
				// exactly five control points.
				if (entry.JawCurveControlPoints == null)
				{
					throw new Exception("No jaw curve defined: " + entry.FullDirectoryName);
				}

				if (entry.JawCurveControlPoints.Count != 5)
				{
					throw new Exception("Invalid jaw curve defined: " + entry.FullDirectoryName);
				}
			}

			if (entry.VisualizationMeshes != null)
			{
				foreach (var visualizationMesh in entry.VisualizationMeshes)
				{
					// A null SaveModelInVisualizationMeshCoordinates counts as false, so only an
					// explicit true combined with Both is rejected.
					if (visualizationMesh.SaveModelInVisualizationMeshCoordinates.GetValueOrDefault(false) &&
						visualizationMesh.RelativeToJaw == ModelBuilderLibraryEntry.JawReferences.Both)
					{
						throw new Exception("Invalid model plate config file: Using SaveModelInVisualizationMeshCoordinates = true together with RelativeToJaw = Both is not supported!");
					}
				}
			}

			// patch missing info

			if ((entry.DisplayInformation == null) || (entry.DisplayInformation == ""))
			{
				entry.DisplayInformation = info.Name;
			}

			if ((entry.Keyword == null) || (entry.Keyword == ""))
			{
				// The default keyword joins the parent folder and the folder names. For example,
				// "...\plates\groupA\plate1" becomes "groupA/plate1".
				entry.Keyword = info.Parent.Name + "/" + info.Name;
			}

			if (entry.ModelHeightMinimum == null)
			{
				// When a height limit is not set, it falls back to ModelHeight, so the range
				// collapses to that single value.
				entry.ModelHeightMinimum = entry.ModelHeight;
			}

			if (entry.ModelHeightMaximum == null)
			{
				entry.ModelHeightMaximum = entry.ModelHeight;
			}
		}
	}
}
