namespace Lantevex.QuataTor.Common.Model.Settings
{
    /// <summary>Where the task pane docks; the values are those of Office's MsoCTPDockPosition, which the add-in's task pane takes.</summary>
    public enum TaskPaneDockPosition
    {
        WindowLeft = 0,
        WindowTop = 1,
        WindowRight = 2,
        WindowBottom = 3,
        Floating = 4
    }
}
