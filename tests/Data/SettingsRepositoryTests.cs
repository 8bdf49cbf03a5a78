/*
 * Writes task pane settings through the repository, reads them back and restores the earlier
 * settings in finally, so the registry is left as it was even when an assertion fails.
 */
using Lantevex.QuataTor.Common.Model.Settings;
using Lantevex.QuataTor.Data.Settings;
using Xunit;

namespace Lantevex.QuataTor.Tests.Data
{
    /// <summary>
    /// Shares the Registry collection with WebApiTests, so xUnit does not run these tests at the
    /// same time.
    /// </summary>
    [Collection("Registry")]
    public class SettingsRepositoryTests
    {
        [Fact]
        public void TaskPaneSettingsRoundTripThroughTheRegistryWithSizesClampedOnRead()
        {
            var repository = new SettingsRepository();
            TaskPaneSettings before = repository.GetTaskPaneSettings();
            try
            {
                repository.SaveTaskPaneSettings(new TaskPaneSettings { Visible = false, Width = 2000, Height = 10, DockPosition = TaskPaneDockPosition.WindowLeft, DownloadPanelExpanded = false });

                TaskPaneSettings read = repository.GetTaskPaneSettings();
                Assert.False(read.Visible);
                // 2000 comes back as 1500 and 10 comes back as 50: reading clamps the width from
                // above and the height from below.
                Assert.Equal(1500, read.Width);
                Assert.Equal(50, read.Height);
                Assert.Equal(TaskPaneDockPosition.WindowLeft, read.DockPosition);
                Assert.False(read.DownloadPanelExpanded);
            }
            finally
            {
                repository.SaveTaskPaneSettings(before);
            }
        }
    }
}
