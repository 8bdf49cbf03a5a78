/*
 * Drives the download form over a fake catalogue of three offers and a target library. Find
 * searches the whole control tree for the one control of a given type. The download test answers
 * the overwrite prompt from a timer while the page script's Download call is waiting on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.WebBrowser;
using Xunit;

namespace Lantevex.QuataTor.Tests.UI
{
    /// <summary>
    /// The download form over a loaded catalogue; the preview page cannot render under Mono, so its
    /// download button is pressed through the object the page calls.
    /// </summary>
    [Collection("UI")]
    public sealed class ShapeLibraryDownloadFormTests : IDisposable
    {
        private readonly CatalogueLibrary catalogue = new CatalogueLibrary { Name = "Catalogue" };
        private readonly MemoryLibrary target = new MemoryLibrary { Name = "My shapes" };
        private readonly ShapeLibraryDownloadForm form = new ShapeLibraryDownloadForm();
        private readonly CatalogueCategory arrows;

        public ShapeLibraryDownloadFormTests()
        {
            // This offer comes first, yet Arrows is the first visible category in both tests, so
            // the paid offer is not among the visible ones.
            catalogue.Offer("Paid arrows", isPaid: true);
            arrows = catalogue.Offer("Arrows", "pointer, direction");
            catalogue.Offer("Boxes", "square");
            form.SourceModel = new Catalogue { catalogue };
            form.TargetModel = target;
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private T Find<T>() where T : Control
        {
            var controls = new List<Control> { form };
            // The list grows while it is walked, which gives a breadth-first pass over every
            // nested control. Single fails if the type is missing or found twice.
            for (int i = 0; i < controls.Count; i++)
                controls.AddRange(controls[i].Controls.Cast<Control>());
            return controls.OfType<T>().Single();
        }

        [Fact]
        public void SearchKeepsFreeCategoriesMatchingEveryTermByNameOrTagAndSelectsTheFirst()
        {
            var list = Find<ShapeLibraryListView>();
            var search = Find<SearchTextBox>();

            // Matches only the tag of Boxes.
            search.Text = "square";
            Assert.True(list.SelectFirstVisibleCategory());
            Assert.Equal("Boxes", list.SelectedCategory.Name);

            // Upper case still selects Arrows, so matching ignores case. Paid arrows is skipped as
            // a paid offer.
            search.Text = "ARROW";
            Assert.True(list.SelectFirstVisibleCategory());
            Assert.Equal("Arrows", list.SelectedCategory.Name);

            // Every term must match, and no category has circle in its name or tags, so nothing is
            // selected.
            search.Text = "arrow circle";
            Assert.False(list.SelectFirstVisibleCategory());
        }

        [Theory]
        [InlineData(false, DialogResult.Cancel, false)]
        [InlineData(true, DialogResult.Yes, true)]
        [InlineData(true, DialogResult.No, false)]
        [InlineData(true, DialogResult.Cancel, null)]
        public void DownloadAsksWhetherToOverwriteACategoryOfTheSameName(bool targetHasIt, DialogResult answer, bool? overwrite)
        {
            if (targetHasIt)
                target.Add("Arrows");
            ICategory downloaded = null;
            form.CategoryDownload += (sender, e) => downloaded = e.Item;
            Assert.True(Find<ShapeLibraryListView>().SelectFirstVisibleCategory());

            using (var timer = new Timer { Interval = 50 })
            {
                // The prompt is modal, so Download does not return until it closes. The ticks
                // still run in its message loop and close it with the answer. With no Arrows in
                // the target there is no prompt, and the answer goes unused.
                timer.Tick += (sender, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (box != null)
                        box.DialogResult = answer;
                };
                timer.Start();
                ((CategoryWebBrowser.PageScript)Find<CategoryWebBrowser>().ObjectForScripting).Download();
            }
            Application.DoEvents();

            Assert.Equal(overwrite, catalogue.Overwrite);
            // Cancel leaves Overwrite null and raises no CategoryDownload. Yes or No passes the
            // flag on and delivers the offered category.
            Assert.Equal(overwrite.HasValue ? arrows : null, downloaded);
        }
    }
}
