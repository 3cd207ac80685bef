// Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.IValueSlider: a slider control the viewer forwards mouse wheel input to.
using System.Windows.Input;

namespace DentalGUIHelper;

public partial interface IValueSlider
{
    bool IsFocused { get; }

    bool AllowMouseWheelWithoutFocus { get; }

    // null when the control has no inner slider element.
    bool? IsActualySliderElementFocused { get; }

    // Focuses the inner slider element; null when there is none, otherwise whether it took the focus.
    bool? FocusActualSliderElement();

    bool Focus();

    void ValueSlider_MouseWheel(object sender, MouseWheelEventArgs e);

    // Whether the slider is shown, so that wheel turns over the scene may move it.
    bool IsSliderVisibleForMouseWheelScrolling { get; }

    // Moves the slider by a wheel turn (delta as in MouseWheelEventArgs.Delta).
    void DoMouseWheelEvent(int delta, bool requireFocus);
}
