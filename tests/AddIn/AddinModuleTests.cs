using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Core.Settings;
using Lantevex.QuataTor.SmartExtension.Interface.SmartResize;
using Lantevex.QuataTor.UI.About;
using Lantevex.QuataTor.UI.Licensing;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace Lantevex.QuataTor.Tests.AddIn
{
    [Collection("UI")]
    public class AddinModuleTests : AddinHost
    {
        [Fact]
        public void StartsWithTheRibbonTheSettingsAsk()
        {
            var tab = Module.GetContainer().Components.OfType<ADXRibbonTab>().Single();
            var shown = tab.Controls.OfType<ADXRibbonGroup>().Where(g => g.Visible)
                .SelectMany(g => g.Controls.OfType<ADXRibbonButton>()).Where(b => b.Visible).Select(b => b.Caption).ToList();
            using (var settings = new SettingsManager())
            {
                Assert.Equal(settings.IsCheckForUpdatesVisible, shown.Contains(Strings.CheckForUpdatesButton));
                Assert.Equal(settings.IsDownloadShapesVisible, shown.Contains(Strings.DownloadShapesButton));
                Assert.Equal(settings.IsOnlineShapeLibraryFeatureEnabled, shown.Contains(Strings.AddShapeLibraryButton));
                // The stress test group always goes; the smart group goes with its buttons.
                Assert.Equal(settings.IsConfigSmartVisible ? 5 : 4, tab.Controls.Count);
            }
            // Not activated: the licence group offers buying and entering a key.
            Assert.Contains(Strings.BuyButton, shown);
            Assert.Contains(Strings.EnterLicenseButton, shown);
            // No task pane control (its ProgID is a hidden string), so nothing can be added yet.
            Assert.False(Button(Strings.AddShapeButton).Enabled);
        }

        [Fact]
        public void LicenceDialogRefusesAKey()
        {
            List<string> texts = null;
            bool closedAfterActivate = true;
            using (OnDialog<EnterLicenseForm>(form =>
            {
                var boxes = All<KryptonTextBox>(form).ToList();
                boxes[0].Text = "Ann Example";
                boxes[1].Text = "PABCD-EFGHJ-KLMNP-QRSTU";
                form.AcceptButton.PerformClick();
                closedAfterActivate = form.DialogResult == DialogResult.OK;
                texts = All<Control>(form).Select(c => c.Text).ToList();
                form.Close();
            }))
                Button(Strings.EnterLicenseButton).Click();

            Assert.False(closedAfterActivate);
            Assert.Contains(Strings.LicenseCodeInvalid, texts);
            Assert.True(Button(Strings.EnterLicenseButton).Enabled);
        }

        [Fact]
        public void AboutBoxOpens()
        {
            AboutForm shown = null;
            using (OnDialog<AboutForm>(form => { shown = form; form.Close(); }))
                Button(Strings.AboutButton).Click();

            Assert.NotNull(shown);
        }

        // Anchored to the right only, a shape keeps its size at the right edge; anchored to both sides, a shape turned
        // upside down stretches between them.
        [Theory]
        [InlineData(0f, ShapeAnchor.None, 300f, 100f)]
        [InlineData(180f, ShapeAnchor.Absolute, 100f, 300f)]
        public void SelectedFixedSizeGroupKeepsItsAnchoredShapeWhenResized(float rotation, ShapeAnchor left, float x, float width)
        {
            Shape a = Slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, 100, 50);
            Shape b = Slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 100, 0, 100, 50);
            b.Rotation = rotation;
            new SmartResizeShapeSettings(b) { AnchorLeft = left, AnchorRight = ShapeAnchor.Absolute, AnchorTop = ShapeAnchor.Absolute, AnchorBottom = ShapeAnchor.Absolute };
            Shape group = Slide.Shapes.Range().Group();
            // Fixed size as older versions stored it, in a tag (name and value through the hidden-string stand-in): the
            // current storage is found by a hidden marker that the placeholders never match.
            group.Tags.Add(StringResolver.ResolveString(-1104244894), StringResolver.ResolveString(-1104245004));

            group.Select(MsoTriState.msoTrue);
            group.Width = 400;
            WaitFor(() => b.Left == x);

            // PowerPoint scaled both; smart resize put the anchored shape back in its place.
            Assert.Equal(new RectangleF(x, 0, width, 50), new RectangleF(b.Left, b.Top, b.Width, b.Height));
            Assert.Equal(new RectangleF(0, 0, 200, 50), new RectangleF(a.Left, a.Top, a.Width, a.Height));
        }

        [Fact]
        public void ShapesWithTheSameAlternativeTextKeepTheirOwnAnchors()
        {
            Shape a = Slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, 100, 50);
            Shape b = Slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 100, 0, 100, 50);
            new SmartResizeShapeSettings(a) { AnchorLeft = ShapeAnchor.Absolute };
            new SmartResizeShapeSettings(b) { AnchorRight = ShapeAnchor.Absolute };
            var items = new ShapeItemCache();
            items.GetPlainItem(a);
            items.GetPlainItem(b);

            Assert.Equal(ShapeAnchor.Absolute, items.GetPlainItem(b).GetAnchors().Right);
        }

        [Fact]
        public void PictureFileIsImportedAsAShapeNamedAfterIt()
        {
            string file = Path.Combine(Path.GetTempPath(), "Picture" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(48, 24))
                bitmap.Save(file, ImageFormat.Png);
            var read = new List<string>();
            try
            {
                var importer = new PowerPointShapeImporter(new[] { file }, new SynchronizationContext());
                importer.ShapeRead += (s, e) => read.Add(e.Item.Name + "|" + e.Item.DataFormat + "|" + (e.Item.Icon != null) + "|" + e.Item.Position);
                importer.Read();
            }
            finally
            {
                File.Delete(file);
            }

            Assert.Equal(new[] { Path.GetFileNameWithoutExtension(file) + "|PowerPoint 12.0 Internal Shapes|True|" }, read);
            // The hidden presentation it was read through is closed again.
            Assert.Equal(1, App.Presentations.Count);

            // A presentation that cannot be opened fails the import instead of ending it as done.
            File.WriteAllText(file, "not a presentation");
            try
            {
                Assert.ThrowsAny<Exception>(() => new PowerPointImportReader(file, new SynchronizationContext()).Read());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FullScreenSlideShowHidesThePaneUntilItEnds()
        {
            var events = Module.GetContainer().Components.OfType<ADXPowerPointAppEvents>().Single();
            DocumentWindow window = App.ActiveWindow;
            Module.RaiseTaskPanesCreate(window);
            ADXTaskPane.ADXCustomTaskPaneInstance pane = Module.TaskPanes[0][window];
            events.RaiseWindowActivate(window.Presentation, window);
            pane.Visible = true; // the user's saved choice
            // PowerPoint deactivates the document window when the show's window takes over.
            events.RaiseWindowDeactivate(window.Presentation, window);

            events.RaiseSlideShowBegin(new SlideShowWindow());
            Assert.False(pane.Visible);
            events.RaiseSlideShowEnd(window.Presentation);
            Assert.True(pane.Visible);
        }

        [Fact]
        public void OfficeColorSchemeSetsThePalette()
        {
            Module.RaiseOfficeColorSchemeChanged(OfficeColorScheme.Black);

            Assert.IsType<DarkPalette>(KryptonManager.CurrentGlobalPalette);
        }
    }
}
