/*
 * Label contract that exposes only its displayed Text.
 */
namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    public interface ILabel : IControl
    {
        string Text { get; set; }
    }
}
