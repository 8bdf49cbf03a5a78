/*
 * Text box contract: labelled text input with width, auto width, a maximum length, a change event
 * and an error flag with hint.
 */
namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    public interface ITextBox : IControl
    {
        event System.EventHandler TextChanged;

        string Text { get; set; }
        int Width { get; set; }
        bool AutoWidth { get; set; }
        string LabelText { get; set; }
        int MaxLength { get; set; }
        bool HasError { get; set; }
        string Hint { get; set; }
    }
}
