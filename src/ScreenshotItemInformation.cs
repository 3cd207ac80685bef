/*
 * Holds one screenshot as an encoded image byte array, together with creation and edit times,
 * export flags, export file naming and a caption. Images passed in are turned into bytes through
 * ImageHelper and turned back on request by GetScreenshotAsImage. IsValid is true only while the
 * byte array is non-null, so a null image leaves the item invalid.
 */
using System;
using System.Drawing;
using System.IO;
using DentalConfig;
using Path = System.IO.Path;

namespace EvreNor
{
  [Serializable]
  public class ScreenshotItemInformation
  {
    /// <summary>
    /// Bit flags that can be combined: ImplantPlanningReport | Webview is 1 | 4 = 5.
    /// </summary>
    [Flags]
    public enum ScreenshotExportTargets
    {
      None = 0,
      ImplantPlanningReport = 1 << 0,
      SurgicalGuideReport = 1 << 1,
      Webview = 1 << 2,
      SmileCreatorReport = 1 << 3,
      PDFExportDentalCAD = 1 << 4,
    }

    public DateTime DateOfCreation { get; private set; } = DateTime.Now;
    public DateTime LastEditDate { get; private set; } = DateTime.Now;
    private byte[] _imageBlob = null;
    public int Id { get; set; }
    public ScreenshotExportTargets ExportTargets { get; set; }
    public byte[] ScreenshotData
    {
      get
      {
        return _imageBlob;
      }
      set
      {
        // Replacing the data through this setter updates LastEditDate. The constructors write the
        // field directly and leave the construction time in place.
        _imageBlob = value;
        LastEditDate = DateTime.Now;
      }
    }

    public string ExportFileName { get; set; }
    private string _exportFileExtension = "." + Config.ApplicationSettings.SaveSceneScreenshotFormat;

    public string ExportFileExtension
    {
      get
      {
        // A null or empty extension, including one set on purpose, is replaced on the next read by
        // "." plus the configured screenshot format.
        if (!string.IsNullOrEmpty(_exportFileExtension))
        {
          return _exportFileExtension;
        }
        else
        {
          return _exportFileExtension = "." + Config.ApplicationSettings.SaveSceneScreenshotFormat;
        }
      }
      set
      {
        _exportFileExtension = value;
      }
    }
    public string ExportFileNameWithExtension
    {
      get
      {
        // Without a file name the result is empty rather than the bare extension.
        if (!string.IsNullOrEmpty(ExportFileName)) return ExportFileName + ExportFileExtension;
        else return string.Empty;
      }
    }

    public string UserDefinedCommentForCaption { get; set; }

    public bool IsValid { get { return ScreenshotData != null; } }

    public string Caption
    {
      get
      {
        // The user comment, when present, is followed by ", " and then by a parenthesised
        // translated date label, the day.month.year date and the short time.
        var UserComment = string.IsNullOrEmpty(UserDefinedCommentForCaption) ? string.Empty : UserDefinedCommentForCaption + ", ";
        var date = DateOfCreation.ToString("dd.MM.yyyy");
        return $"{UserComment}({Config.Translation["ScreenshotImageEditor.ScreenshotCaption.Date"]}: {date} {DateOfCreation.ToShortTimeString()})";
      }
    }

    public ScreenshotItemInformation(Image image)
    {
      if (image is not null)
        _imageBlob = ImageHelper.ImageToByteArray(image);
    }

    public ScreenshotItemInformation(Image image, DateTime lastEditDate) : this(image)
    {
      LastEditDate = lastEditDate;
    }

    public ScreenshotItemInformation(byte[] imageBlob)
    {
      _imageBlob = imageBlob;
    }

    public Image GetScreenshotAsImage()
    {
      return ImageHelper.ByteArrayToImage(_imageBlob);
    }
  }
}
