/*
 * Radio button contract: caption, checked state and a change event.
 */
namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    public interface IRadioButton : IControl
    {
        event System.EventHandler CheckedChanged;

        string Text { get; set; }
        bool Checked { get; set; }
    }
}
