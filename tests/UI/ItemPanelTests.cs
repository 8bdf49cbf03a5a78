/*
 * Checks arrow-key focus movement in an ItemPanel that has to scroll. A 100 by 50 panel holds
 * three boxes 40 high at tops 0, 200 and 400. The middle and bottom boxes lie outside the visible
 * area, so moving down to them must scroll the panel.
 */
using System.Drawing;
using System.Windows.Forms;
using Lantevex.QuataTor.UI.Common.Controls;
using Xunit;

namespace Lantevex.QuataTor.Tests.UI
{
    [Collection("UI")]
    public class ItemPanelTests
    {
        private sealed class Panel : ItemPanel
        {
            public Panel() { AutoScroll = true; Size = new Size(100, 50); }
            /// <summary>
            /// Returning true asks for a relayout on every layout pass, whatever the sizes.
            /// </summary>
            protected override bool ShouldRelayout(Size currentClientSize, Size autoScrollMinSize) { return true; }
            public Box Add(int top)
            {
                var box = new Box(this);
                box.SetBounds(new Rectangle(0, top, 100, 40));
                Items.Add(box);
                OwnedItems.Add(box);
                return box;
            }
            public bool Down() { return FocusInDirection(NavigationDirection.Down); }
            public bool Up() { return FocusInDirection(NavigationDirection.Up); }
        }

        private sealed class Box : WidgetBase
        {
            public Box(ContentItem parent) : base(parent) { }
            public override bool CanReceiveFocus() { return true; }
            protected override void OnPaintContent(PaintEventArgs e) { }
        }

        [Fact]
        public void ArrowKeysMoveFocusBetweenItemsAlsoWhenThePanelIsScrolled()
        {
            using (var form = new Form())
            using (var panel = new Panel())
            {
                form.Controls.Add(panel);
                Box top = panel.Add(0), middle = panel.Add(200), bottom = panel.Add(400);
                // Showing the form creates the window handles before the layout and focus changes
                // below.
                form.Show();
                panel.PerformLayout();
                // Focus starts on the top box, so the first Down has to reach a box below the
                // visible area.
                panel.SetActiveChild(top);

                Assert.True(panel.Down());
                Assert.Same(middle, panel.GetLastActiveChild());
                // A non-zero scroll position shows that the panel scrolled to bring the middle box
                // into view.
                Assert.NotEqual(0, panel.AutoScrollPosition.Y);
                Assert.True(panel.Down());
                Assert.Same(bottom, panel.GetLastActiveChild());
                Assert.True(panel.Up());
                Assert.Same(middle, panel.GetLastActiveChild());
            }
        }
    }
}
