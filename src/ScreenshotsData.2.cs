using DentalConfig;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace EvreNor
{
	/// <summary>
	/// Main object that stores all the screenshots that have been uploaded or transferred to uses.
	/// </summary>
	[Serializable]
	public class ScreenshotsData
	{
		/// <summary>
		/// Stores all the screenshots used by the current order process
		/// </summary>
		public List<ScreenshotItemInformation> Screenshots { get; } = new List<ScreenshotItemInformation>();

		private ScreenshotsSettings _screenshotsSettings;
		/// <summary>
		/// General screenshot settings for current order.
		/// </summary>
		public ScreenshotsSettings ScreenshotsSettings => _screenshotsSettings ??= new ScreenshotsSettings();

		private Dictionary<int, ScreenshotFootprintAtTargetGeneration> _screenshotFootprintsAtTargetGeneration;
		/// <summary>
		/// This dictionary stores the footprints of the existing screenshots at the time the 3D targets are generated (more specific, when the smile preview is entered).
		/// By managing the footprints, we can see, when an update of the target is necessary for a particular use (i.e. implant planning report, pdf report....)
		/// </summary>
		public Dictionary<int, ScreenshotFootprintAtTargetGeneration> ScreenshotFootprintsAtTargetGeneration => _screenshotFootprintsAtTargetGeneration ??= new Dictionary<int, ScreenshotFootprintAtTargetGeneration>();

		#region Events and event handlers

		public delegate void OnScreenshotAddedEventHandler(object sender, ScreenshotItemInformation newScreenshot);

		/// <summary>
		/// Event that is fired when a screenshot is added to this screenshotdata object.
		/// </summary>
		[field: NonSerialized]
		public event OnScreenshotAddedEventHandler OnScreenshotAdded;

		#endregion Events and event handlers

		/// <summary>
		/// Adds a screenshot to this screenshots data object.
		/// In this way the screenshot event is fired.
		/// </summary>
		/// <param name="screenshot"></param>
		public void AddScreenshot(ScreenshotItemInformation screenshot)
		{
			// We assign the screenshot id by this point, so we are sure there is no duplication
			// and also that it is done from a safe place.
			screenshot.Id = NextScreenshotId;

			// The event fires after the list is updated, so handlers already see the new
			// screenshot in Screenshots.
			Screenshots.Add(screenshot);
			OnScreenshotAdded?.Invoke(this, screenshot);
		}

		/// <summary>
		/// Detect if exist screenshots for a given export target (i.e. implant planning report).
		/// </summary>
		/// <param name="targets"></param>
		/// <returns></returns>
		public bool HasScreenshotsForGivenExportTarget(ScreenshotItemInformation.ScreenshotExportTargets targets)
		{
			if (this.Screenshots == null || this.Screenshots.Count == 0)
				return false;

			// HasFlag needs every bit of targets, so a combined value matches only screenshots
			// carrying all of them; None matches any screenshot.
			return this.Screenshots.Exists(item => item.ExportTargets.HasFlag(targets));
		}

		/// <summary>
		/// Gets the next screenshotId for each screenshot.
		/// In this way, a screenshot will be un-ambigously assigned to a screenshot, even if a new one is deleted and another one is added.
		/// </summary>
		public int NextScreenshotId => _nextScreenshotId++;
		private int _nextScreenshotId = 0;

		/// <summary>
		/// Syncs each footprint with the screenshot's current flags for the given targets and
		/// stamps the generation time for them.
		/// </summary>
		public void UpdateScreenshotToExportTargetsAtTargetGeneration(ScreenshotItemInformation.ScreenshotExportTargets exportTargetsToUpdate)
		{
			// None would match every flag test below and only stamp times, so it is skipped.
			if (exportTargetsToUpdate == ScreenshotItemInformation.ScreenshotExportTargets.None)
				return;

			foreach (ScreenshotItemInformation screenshot in Screenshots)
			{
				if (ScreenshotFootprintsAtTargetGeneration.ContainsKey(screenshot.Id))
				{
					// The footprint drops the targets the screenshot no longer has and gains those
					// it now has; with combined targets HasFlag needs all bits, so partial
					// overlaps change nothing.
					if (ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets.HasFlag(exportTargetsToUpdate) && !screenshot.ExportTargets.HasFlag(exportTargetsToUpdate))
						ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets &= ~exportTargetsToUpdate;
					else if (!ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets.HasFlag(exportTargetsToUpdate) && screenshot.ExportTargets.HasFlag(exportTargetsToUpdate))
						ScreenshotFootprintsAtTargetGeneration[screenshot.Id].ExportTargets |= exportTargetsToUpdate;
				}
				else
				{
					// A footprint is only created for screenshots that use the targets, so
					// unrelated screenshots get no entry.
					if (screenshot.ExportTargets.HasFlag(exportTargetsToUpdate))
					{
						var newFootPrint = new ScreenshotFootprintAtTargetGeneration();
						newFootPrint.ExportTargets = exportTargetsToUpdate;
						ScreenshotFootprintsAtTargetGeneration.Add(screenshot.Id, newFootPrint);
					}
				}

				// Any screenshot with a footprint gets the time stamped, even if its flags were
				// unchanged, as the footprint now reflects this generation.
				if (ScreenshotFootprintsAtTargetGeneration.ContainsKey(screenshot.Id))
				{
					if (ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration != null)
					{
						if (ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration.ContainsKey(exportTargetsToUpdate))
							ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration[exportTargetsToUpdate] = DateTime.Now;
						else
							ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration.Add(exportTargetsToUpdate, DateTime.Now);
					}
					else
					{
						// The dictionary may be null after deserialization or on a fresh
						// footprint, so it is created here.
						ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration = new();
						ScreenshotFootprintsAtTargetGeneration[screenshot.Id].TimeAtTargetGeneration.Add(exportTargetsToUpdate, DateTime.Now);
					}
				}
			}

			//Evaluate screenshots that have been removed (this is actually not the responsibility of this method
			//remove the one which has been deleted within the last screenshot viewer
			//and remove export target if needed
			#region Remove deleted screenshots
			var keysAffectedByRemoval = new List<KeyValuePair<int, ScreenshotItemInformation.ScreenshotExportTargets>>();

			// Footprints of deleted screenshots are collected first because the dictionary cannot
			// be changed while it is enumerated.
			foreach (var kvp in ScreenshotFootprintsAtTargetGeneration)
			{
				// The stored value is the footprint without the targets being updated now, e.g.
				// flags 1|8 updated with 1 leaves 8.
				if (!Screenshots.Exists(sii => sii.Id == kvp.Key))
					keysAffectedByRemoval.Add(new KeyValuePair<int, ScreenshotItemInformation.ScreenshotExportTargets>(kvp.Key, kvp.Value.ExportTargets & ~exportTargetsToUpdate));
			}

			var idsOfItemsToRemove = new List<KeyValuePair<int, ScreenshotItemInformation.ScreenshotExportTargets>>();
			foreach (var kvp in keysAffectedByRemoval)
			{
				// A deleted screenshot's footprint is only dropped when no other targets remain;
				// otherwise it stays unchanged so other targets still see the deletion.
				if (kvp.Value == ScreenshotItemInformation.ScreenshotExportTargets.None)
					idsOfItemsToRemove.Add(kvp);
			}

			foreach (var kvp in idsOfItemsToRemove)
			{
				ScreenshotFootprintsAtTargetGeneration.Remove(kvp.Key);
			}
			#endregion
		}
	}

	/// <summary>
	/// Stores the general setting for screenshot generation process.
	/// </summary>
	[Serializable]
	public class ScreenshotsSettings
	{
		/// <summary>
		/// Defaults to 1; the setter ignores values below 1, so it never drops under 1.
		/// </summary>
		private int _resolutionSteps = 1;

		/// <summary>
		/// Resolution increase steps.
		/// Note that this is not a multiplier as is! This increases the screenshot size using an exponential correlation.
		/// </summary>
		public int ResolutionSteps
		{
			get { return _resolutionSteps; }
			set
			{
				if (value < 1)
					return;
				_resolutionSteps = value;
			}
		}

		/// <summary>
		/// Stores the output folder for all the required screenshots.
		/// </summary>
		public string OutputFolder { get; set; }
	}

	/// <summary>
	/// Contains all required information for a given screenshot.
	/// </summary>
	[Serializable]
	public class ScreenshotItemInformation
	{
		/// <summary>
		/// Flags values are single bits so one screenshot can serve several targets, e.g. 1|16 =
		/// 17.
		/// </summary>
		[Flags]
		public enum ScreenshotExportTargets
		{
			None = 0,
			ImplantPlanningReport = 1,
			SurgicalGuideReport = 2,
			Webview = 4,
			SmileCreatorReport = 8,
			PDFExportDentalCAD = 16
		}

		/// <summary>
		/// The screenshot is always stored in the original size in a byte array.
		/// </summary>
		private byte[] _imageBlob;

		/// <summary>
		/// Gets the id of this screenshot. Id is unique in the entire system and can be used for searching screenshot in screenshot data object.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Indicates for which 3rd party tool or export function the given screenshot is used for.
		/// </summary>
		public ScreenshotExportTargets ExportTargets { get; set; }

		/// <summary>
		/// Gets or sets the original size screenshot data.
		/// </summary>
		public byte[] ScreenshotData
		{
			get { return _imageBlob; }
			set
			{
				// Setting the data always updates LastEditDate, even when the same array is set.
				_imageBlob = value;
				LastEditDate = DateTime.Now;
			}
		}

		/// <summary>
		/// Gets or sets the export name without the extension for this screenshot. This file name will be used when this screenshot is stored on disk or to avoid it to be doublicated.
		/// If this is empty, this screenshot will not provide its data to any other tool.
		/// </summary>
		public string ExportFileName { get; set; }

		/// <summary>
		/// The extension is taken from the application settings when the object is created, not
		/// when it is read.
		/// </summary>
		private string _exportFileExtension = $".{Config.ApplicationSettings.SaveSceneScreenshotFormat}";

		/// <summary>
		///Stores the screenshot file extension.
		/// </summary>
		public string ExportFileExtension
		{
			get
			{
				// An empty or null value falls back to the configured format, so the getter never
				// returns empty.
				if (!string.IsNullOrEmpty(_exportFileExtension))
					return _exportFileExtension;

				return _exportFileExtension = $".{Config.ApplicationSettings.SaveSceneScreenshotFormat}";
			}
			set => _exportFileExtension = value;
		}

		/// <summary>
		/// Contains the export file name with the extension.
		/// </summary>
		public string ExportFileNameWithExtension
		{
			get
			{
				// Without ExportFileName the result is empty, and the extension alone is never
				// returned.
				if (!string.IsNullOrEmpty(ExportFileName))
					return ExportFileName + ExportFileExtension;

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the date of creation for this screenshot.
		/// </summary>
		public DateTime DateOfCreation { get; private set; } = DateTime.Now;

		/// <summary>
		/// Gets the date when the last edition has been done on this screenshot
		/// </summary>
		public DateTime LastEditDate { get; private set; } = DateTime.Now;

        /// <summary>
		/// Gets or sets an user defined comment.
		/// Other comments are always composed by EvreNor.
		/// </summary>
        public string UserDefinedCommentForCaption { get; set; }

		/// <summary>
		/// Gets the whole caption.
		/// </summary>
		public string Caption
		{
			get
			{
				// A user comment is followed by ", " only when present, e.g. "Front, (Date:
				// 01.02.2024 10:30)".
				var screenshotComment = string.IsNullOrEmpty(UserDefinedCommentForCaption) ? string.Empty : $"{UserDefinedCommentForCaption}, ";
				var dateOfCreation = DateOfCreation.ToString("dd.MM.yyyy");

				return $"{screenshotComment}({ConfigBase.Translation["ScreenshotImageEditor.ScreenshotCaption.Date"]}: {dateOfCreation} {DateOfCreation.ToShortTimeString()})";
			}
		}

		/// <summary>
		/// Constructor. Creates a new screenshot data given an image file.
		/// </summary>
		/// <param name="image"></param>
		public ScreenshotItemInformation(Image image) : base()
        {
            // The image is converted to bytes at once, so the caller keeps ownership of the Image.
            _imageBlob = DentalConfig.ImageHelper.ImageToByteArray(image);
        }

        /// <summary>
		/// Constructor. Creates a new screenshot data given an image file.
		/// </summary>
		/// <param name="image"></param>
		public ScreenshotItemInformation(Image image, DateTime lastEditDate) : this(image)
        {
            // Overrides the edit date set during construction, e.g. when restoring a stored
            // screenshot.
            LastEditDate = lastEditDate;
        }

        /// <summary>
        /// Constructor. Create a new screenshot data object given a raw byte blob.
        /// </summary>
        /// <param name="imageBlob"></param>
        public ScreenshotItemInformation(byte[] imageBlob) : base()
        {
            // The array is stored as given; later changes by the caller show up here.
            _imageBlob = imageBlob;
        }

		/// <summary>
		/// Returns the current screenshot as Image.
		/// </summary>
		/// <returns></returns>
		public Image GetScreenshotAsImage() => ImageHelper.ByteArrayToImage(_imageBlob);
	}
}
