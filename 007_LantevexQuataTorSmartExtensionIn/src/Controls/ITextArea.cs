/*
 * Text area contract with width and height, auto width, a maximum length, a change event and an
 * error flag with hint.
 */
namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    public interface ITextArea : IControl
    {
        event System.EventHandler TextChanged;

        string Text { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        bool AutoWidth { get; set; }
        int MaxLength { get; set; }
        bool HasError { get; set; }
        string Hint { get; set; }
    }
}
