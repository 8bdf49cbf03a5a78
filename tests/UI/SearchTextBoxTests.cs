/*
 * Setting Text from code must update the box's lines and raise TextChanged once per assignment.
 * After clearing, Text stays empty while the box shows its placeholder.
 */
using Xunit;

namespace Lantevex.QuataTor.Tests.UI
{
    [Collection("UI")]
    public class SearchTextBoxTests
    {
        [Fact]
        public void TextSetInCodeReachesTheBoxAndItsListeners()
        {
            using (var box = new SearchTextBox())
            {
                int changes = 0;
                box.TextChanged += (s, e) => changes++;
                box.Text = "arrow";
                Assert.Equal(new[] { "arrow" }, box.Lines);
                Assert.Equal(1, changes);

                box.Text = string.Empty;
                Assert.Equal(string.Empty, box.Text);
                // The box shows the placeholder again.
                Assert.NotEmpty(box.Lines[0]);
            }
        }
    }
}
