namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    /// <summary>
    /// Holds radio buttons added in order, as one exclusive choice.
    /// </summary>
    public interface IRadioButtonGroup : IControl
    {
        // Adds the next radio button to the group
        IRadioButton AddRadioButton(string text);
    }
}
