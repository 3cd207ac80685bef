using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace EvreNor
 
{
  /// <summary>
  /// Tree node for one jaw. Only IsSelected and IsExpanded raise PropertyChanged; changes to Name,
  /// JawType or Index do not update bound views.
  /// </summary>
  public class SelectableJaw : System.ComponentModel.INotifyPropertyChanged
  {
    #region constructors
    public SelectableJaw()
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
    public JawType JawType { get; set; }
    public int Index { get; set; }
    public bool? IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected=value;
        // Raised on every set, even when the value is unchanged. The literal name must be kept in
        // step if the property is renamed.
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
    /// Assigning a new collection raises no event, so bindings keep the old instance; add to or
    /// clear the existing one instead.
    /// </summary>
    public ObservableCollection<SelectablePartType> SelectablePartTypes { get; set; } = new ObservableCollection<SelectablePartType>();

  }
}
