namespace Lantevex.QuataTor.Common.Model.Settings
{
    /// <summary>The task pane's stored state; the defaults are those the settings repository reads where nothing is stored.</summary>
    public class TaskPaneSettings
    {
        public bool Visible { get; set; } = true;

        public int Width { get; set; } = 350;

        public int Height { get; set; } = 300;

        public TaskPaneDockPosition DockPosition { get; set; } = TaskPaneDockPosition.WindowRight;

        public bool DownloadPanelExpanded { get; set; } = true;
    }
}
