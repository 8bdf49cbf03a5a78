/*
 * Form contract whose Add methods each return a control interface (label, text box, text area,
 * drop-down list, check box or radio button group) for the caller to configure.
 */
using Lantevex.QuataTor.SmartExtension.Interface.Controls;

namespace Lantevex.QuataTor.SmartExtension.Interface
{
    public interface ISmartOptionsForm
    {
        ILabel AddLabel(string text);
        ITextBox AddTextBox(string labelText, string text);
        ITextArea AddTextArea(string text, int height);
        IDropDownList AddDropDownList();
        ICheckBox AddCheckBox(string text);
        IRadioButtonGroup AddRadioButtonGroup();
    }
}
