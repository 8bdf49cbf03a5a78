/*
 * Drop-down list contract: Items holds the choices, SelectedIndex picks one, and SelectionChanged
 * reports changes, plus label, width and error-hint settings.
 */
using System.Collections;

namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    public interface IDropDownList : IControl
    {
        event System.EventHandler SelectionChanged;

        int Width { get; set; }
        bool AutoWidth { get; set; }
        IList Items { get; }
        int SelectedIndex { get; set; }
        string LabelText { get; set; }
        bool HasError { get; set; }
        string Hint { get; set; }
    }
}
