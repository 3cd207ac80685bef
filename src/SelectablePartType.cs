using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EvreNor
{
  /// <summary>
  /// Tree node for one tooth part type under a jaw. Only IsSelected and IsExpanded notify bound
  /// views.
  /// </summary>
  public class SelectablePartType : System.ComponentModel.INotifyPropertyChanged
  {
    #region constructors
    public SelectablePartType()
    {

    }
    #endregion
    #region protected/private members

    /// <summary>
    /// Null is accepted and passed through unchanged; both states start as false, not null.
    /// </summary>
    private bool? _isSelected = false;
    private bool? _isExpanded = false;
    #endregion

    #region properties
    
    public string Name { get; set; }
    public ToothPartType ToothPartType { get; set; }
    public bool? IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected=value;
        // Raised on every set, even when the value is unchanged. The literal name must match the
        // property name.
        RaisePropertyChanged("IsSelected");
      }
    }
    public bool? IsExpanded
    {
      get { return _isExpanded; }
      set
      {
        _isExpanded = value;
        RaisePropertyChanged("IsExpanded");
      }
    }
    #endregion

    #region INotifyPropertyChanged
    /// <summary>
    /// <see cref="INotifyPropertyChanged"/> event that forwards changed property events.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Invokes the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">
    /// The property for which sending events
    /// should be enforced (optional; pass null if manual invocation is required).
    /// </param>
    protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {

      // Object creation for PropertyChangedEventArgs is required here.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion INotifyPropertyChanged


    /// <summary>
    /// Replacing this collection raises no event, so bound views keep showing the old one.
    /// </summary>
    public ObservableCollection<SelectableViewerObject> SelectableViewerObjects { get; set; } = new ObservableCollection<SelectableViewerObject>();

  }
}
