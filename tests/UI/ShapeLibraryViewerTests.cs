/*
 * Tests the shape library viewer and task pane by hosting them in a real WinForms form over an
 * in-memory library collection. The tests drive them through public calls and through reflection
 * into private members. Each test instance gets its own collection holding one library, a renderer
 * and a form, and Dispose releases the form and then the renderer. Tests add their categories
 * first and then call ShowViewer, which binds the library last. Work that finishes later is
 * awaited with WaitFor, which keeps the message loop running until a condition holds.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;
using Xunit;

namespace Lantevex.QuataTor.Tests.UI
{
    /// <summary>The task pane's library viewer over in-memory libraries, shown in a form.</summary>
    public sealed class ShapeLibraryViewerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so categories added in one test never reach
        /// another.
        /// </summary>
        private readonly MemoryLibraryCollection collection = new MemoryLibraryCollection();
        /// <summary>
        /// Cast to MemoryLibrary so tests can set AccessRights and get MemoryCategory back from
        /// Add.
        /// </summary>
        private readonly MemoryLibrary library;
        /// <summary>
        /// Supplies the overlay that each viewer is built on.
        /// </summary>
        private readonly ShapeLibraryRoot renderer = new ShapeLibraryRoot();
        private readonly Form form = new Form();

        public ShapeLibraryViewerTests()
        {
            library = (MemoryLibrary)collection.AddShapeLibrary("My shapes");
        }

        public void Dispose()
        {
            // Disposing the form also disposes the viewers it holds, so they go before the
            // renderer whose overlay they use.
            form.Dispose();
            renderer.Dispose();
        }

        /// <summary>
        /// The viewer is docked and the form shown before SetShapeLibrary, so the library is bound
        /// to a control that already has a handle and a size.
        /// </summary>
        private ShapeLibraryViewControl ShowViewer()
        {
            ShapeLibraryViewControl viewer = new ShapeLibraryViewControl(renderer.GetOverlay());
            viewer.Dock = DockStyle.Fill;
            form.Controls.Add(viewer);
            form.Show();
            viewer.SetShapeLibrary(library);
            return viewer;
        }

        /// <summary>
        /// Polls about every 10 ms and pumps messages so UI-thread callbacks can run. After 10
        /// seconds it stops, and the final check fails the test if the condition is still false.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        [Fact]
        public void PaneAddsTheSelectedSlideShapeToTheLibraryAndTheCategoryMenuPastesIt()
        {
            // The first category receives the added shape, as the wait below shows. The second
            // stays without shapes so a paste into it can be seen.
            ICategory category = library.Add("Arrows");
            ICategory empty = library.Add("Empty");
            ShapeLibraryTaskPane pane = new ShapeLibraryTaskPane();
            pane.Dock = DockStyle.Fill;
            form.Controls.Add(pane);
            form.Show();
            // One shape selected on the slide, as the host answers.
            pane.ShowingAddShapes += (s, e) => e.Cancel = true;
            // The pane takes the bytes, format, screenshot and name from this handler and stores
            // them as the new shape.
            pane.ShapeDataRequested += (s, e) =>
            {
                e.Data = new MemoryStream(new byte[] { 1, 2 });
                e.DataFormat = "fmt";
                e.Screenshot = new Bitmap(8, 8);
                e.Name = "Star";
            };
            pane.LocalShapeLibraries = collection;
            Assert.True(pane.CanAddShape);

            pane.AddShape();

            // Adding completes later, so events are pumped until the shape shows up in the first
            // category.
            WaitFor(() => category.Shapes.Count == 1);
            Assert.Equal("Star", category.Shapes[0].Name);

            // The menu of a category that holds no shape offers Paste (item 2) once a shape is copied.
            BusyIndicator indicator = ((ShapeLibraryViewControl)typeof(ShapeLibraryTaskPane).GetMethod("GetShapeLibraryViewControl",
                BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IShapeLibrary) }, null).Invoke(pane, new object[] { library })).GetViewer();
            // The private strip is read so its items can be checked after each showing.
            ContextMenuStrip strip = (ContextMenuStrip)typeof(BusyIndicator).GetField("categoryMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(indicator);
            // Calling the private ShowMenuAt sets the items' availability for the empty category's
            // control. Closing the strip right away keeps it from staying open, and the items keep
            // their state for the asserts.
            Action showMenu = () =>
            {
                typeof(BusyIndicator).GetMethod("ShowMenuAt", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(indicator, new object[] { indicator.GetCategoryControl(empty), Point.Empty });
                strip.Close();
            };
            WaitFor(() => !indicator.IsBusy());
            showMenu();
            Assert.False(strip.Items[2].Available);
            // Until this copy the clipboard is empty, which is why Paste was unavailable above.
            collection.Clipboard.SetShape(category.Shapes[0], false);
            showMenu();
            // A click as the strip reports it (Mono's PerformClick does not raise ItemClicked).
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(strip, new object[] { new ToolStripItemClickedEventArgs(strip.Items[2]) });
            // The paste also completes later, so the test waits for the copied shape to land.
            WaitFor(() => empty.Shapes.Count == 1);
            Assert.Equal("Star", empty.Shapes[0].Name);
        }

        [Fact]
        public void SearchShowsTheShapesWhoseNameTagsOrCategoryMatchEveryTerm()
        {
            // The text after the bar acts as a tag, as the search for round below shows.
            ICategory category = library.Add("Arrows", "red circle|round", "blue square");
            ShapeLibraryViewControl viewer = ShowViewer();
            BusyIndicator indicator = viewer.GetViewer();
            CategoryControl control = indicator.GetCategoryControl(category);
            // Applies the search text, then returns the names of the shapes whose tiles are still
            // children of the category control.
            Func<string, string[]> shown = text =>
            {
                viewer.SetSearchText(text);
                return category.Shapes.Where(shape => control.GetChildren().Contains(control.GetShapeControl(shape))).Select(shape => shape.Name).ToArray();
            };

            // The match ignores case.
            Assert.Equal(new[] { "red circle" }, shown("CIRCLE"));
            Assert.Equal(new[] { "red circle" }, shown("round"));
            // A term that matches the category name keeps every shape in it.
            Assert.Equal(new[] { "red circle", "blue square" }, shown("arrows"));
            // Every term must match one shape. Here blue matches only the square and round only
            // the circle, so nothing is left and the category control itself leaves the indicator.
            Assert.Empty(shown("blue round"));
            Assert.DoesNotContain(control, indicator.GetChildren());
            Assert.Equal(2, shown(string.Empty).Length);
        }

        [Fact]
        public void TrialLimitsLockShapesBeyondTheCategoryAndTotalBudgetsWhileIdle()
        {
            // Six, six and two shapes, 14 in all, against a budget of four per category and eight
            // in total.
            ICategory first = library.Add("A", "1", "2", "3", "4", "5", "6");
            ICategory second = library.Add("B", "1", "2", "3", "4", "5", "6");
            ICategory third = library.Add("C", "1", "2");
            BusyIndicator indicator = ShowViewer().GetViewer();
            Func<ICategory, bool[]> available = category =>
                category.Shapes.Select(shape => indicator.GetCategoryControl(category).GetShapeControl(shape).IsAvailable()).ToArray();

            // The first two categories each get four shapes, which uses up the total of eight, so
            // the third gets none.
            bool[] fourOfSix = { true, true, true, true, false, false };
            Assert.Equal(fourOfSix, available(first));
            Assert.Equal(fourOfSix, available(second));
            Assert.Equal(new[] { false, false }, available(third));

            // While loading is shown the limits are lifted, so the third category's shapes become
            // available.
            indicator.ShowLoading(true);
            Assert.Equal(new[] { true, true }, available(third));
        }

        [Fact]
        public void OrderLinkShowsAsSoonAsWorkLeavesAShapeLockedAndHidesWhenNoneIs()
        {
            // Four shapes fit the budget of four per category, so the link starts hidden.
            ICategory category = library.Add("A", "1", "2", "3", "4");
            ShapeLibraryViewControl viewer = ShowViewer();
            BusyIndicator indicator = viewer.GetViewer();
            KryptonLinkLabel orderLink = viewer.Controls.OfType<KryptonLinkLabel>().Single();
            Assert.False(orderLink.Visible);

            // A fifth shape goes past the budget and stays locked, which brings the link up.
            indicator.SetWork(category.AddShape(null, null, new MemoryStream(), "fmt", null, null, "5"), "adding", "failed", null, true);
            WaitFor(() => orderLink.Visible);

            // Removing the fifth shape brings the count back to four, so the link hides again.
            indicator.SetWork(category.RemoveShape(category.Shapes[4]), "removing", "failed", null, true);
            WaitFor(() => !orderLink.Visible);
        }

        [Fact]
        public void CatalogueCategoriesUseOnlyTheirOwnTrialLimit()
        {
            MemoryCategory limited = library.Add("A", "1", "2", "3", "4", "5", "6");
            MemoryCategory unlimited = library.Add("B", "1", "2", "3", "4", "5", "6");
            // With this owner each category uses its own TrialShapesPerCategory. Five and all six
            // make eleven available, more than the total of eight seen above, so the total budget
            // is not applied.
            limited.LastModifiedBy = unlimited.LastModifiedBy = CategoryPropertyValues.LANTEVEX_ADD_IN_OWNER;
            limited.TrialShapesPerCategory = 5;
            unlimited.TrialShapesPerCategory = -1;
            BusyIndicator indicator = ShowViewer().GetViewer();
            Func<ICategory, int> available = category =>
                category.Shapes.Count(shape => indicator.GetCategoryControl(category).GetShapeControl(shape).IsAvailable());

            Assert.Equal(5, available(limited));
            Assert.Equal(6, available(unlimited));
        }

        [Fact]
        public void ShapeMenuFollowsTheReadOnlyStateAndThePanesVetoes()
        {
            ICategory category = library.Add("A", "one");
            ShapeLibraryViewControl viewer = ShowViewer();
            ShapeContextMenu menu = viewer.GetViewer().GetShapeMenu();
            TrialShapeControl tile = viewer.GetViewer().GetCategoryControl(category).GetShapeControl(category.Shapes[0]);
            // The private strip is read so item states can be checked after ShowAt.
            ContextMenuStrip strip = (ContextMenuStrip)typeof(ShapeContextMenu).GetField("_contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            Func<int, bool> enabled = index => strip.Items[index].Enabled;
            // Items: 0 add, 1 add shapes, 2 update, 4 add to slide, 6 cut, 7 copy, 8 paste, 10 rename, 11 remove.
            viewer.AddEnablingAddOrUpdateShapeHandler((s, e) => e.Cancel = true);
            viewer.SetCanAddShapeToSlide(true);

            // ShowAt refreshes the items for the tile. The strip is closed at once, and the items
            // keep their state.
            menu.ShowAt(tile, Point.Empty);
            strip.Close();
            Assert.False(enabled(0));
            Assert.False(enabled(2));
            Assert.True(strip.Items[1].Available);
            Assert.True(enabled(4) && enabled(6) && enabled(7) && enabled(10) && enabled(11));
            // Outside a pane there is no clipboard to paste from.
            Assert.False(strip.Items[8].Available);

            // A read-only library with no slide target hides add shapes and disables every
            // changing item. Copy stays enabled.
            library.AccessRights = ShapeLibraryAccessRights.ReadOnly;
            viewer.SetCanAddShapeToSlide(false);
            menu.ShowAt(tile, Point.Empty);
            strip.Close();
            Assert.False(strip.Items[1].Available);
            Assert.False(enabled(4) || enabled(6) || enabled(10) || enabled(11));
            Assert.True(enabled(7));
        }
    }
}
