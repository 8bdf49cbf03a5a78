/*
 * Check box contract: caption text, checked state and a change event.
 */
namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    public interface ICheckBox : IControl
    {
        event System.EventHandler CheckedChanged;

        string Text { get; set; }
        bool Checked { get; set; }
    }
}
