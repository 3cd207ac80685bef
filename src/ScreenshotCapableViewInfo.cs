/*
 * Pairs a screenshot-capable view with an optional title and icon source. IsViewForButton is true
 * only when both are non-empty, so views built with the one-argument constructor never qualify.
 */
#nullable enable

using System.Windows;

namespace EvreNor
{
  public class ScreenshotCapableViewInfo
  {
    public IScreenshotCapableView ScreenshotCapableView { get; }
    public string? Title { get; }
    public string? IconSource { get; }
    public bool IsViewForButton => !string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(IconSource);

    public ScreenshotCapableViewInfo(
      string title,
      string iconSource,
      IScreenshotCapableView view)
    {
      ScreenshotCapableView = view;
      Title = title;
      IconSource = iconSource;
    }

    public ScreenshotCapableViewInfo(IScreenshotCapableView view)
    {
      ScreenshotCapableView = view;
    }
  }
}
