using System.Windows.Forms;

/// <summary>
/// A double-buffered table layout panel, so forms that lay out many controls do not flicker.
/// </summary>
internal class ButtonTablePanel : TableLayoutPanel
{
    public ButtonTablePanel()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
    }
}
