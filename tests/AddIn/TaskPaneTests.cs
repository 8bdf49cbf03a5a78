using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using AddinExpress.MSO;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.AddIn.TaskPanes;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace Lantevex.QuataTor.Tests.AddIn
{
    /// <summary>The task pane's jobs, with its control made the way a host that finds the control's ProgID makes it.</summary>
    [Collection("UI")]
    public class TaskPaneTests : AddinHost
    {
        private readonly ShapeLibraryTaskPaneContainer pane;
        private readonly Shape shape;

        public TaskPaneTests()
        {
            ADXTaskPane taskPane = Module.TaskPanes[0];
            taskPane.ControlProgID = typeof(ShapeLibraryTaskPaneContainer).GetCustomAttribute<ProgIdAttribute>().Value;
            Module.RaiseTaskPanesCreate(App.ActiveWindow);
            taskPane[App.ActiveWindow].Visible = true;
            pane = (ShapeLibraryTaskPaneContainer)taskPane[App.ActiveWindow].Control;
            Assert.True(WaitFor(() => pane.CanAddShape));
            shape = Slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 50, 60, 120, 80);
        }

        [Fact]
        public void AddingTheSelectedSlideShapeCopiesItForTheLibrary()
        {
            shape.Select(MsoTriState.msoTrue);
            string copied = null;
            pane.ShapesCopying += (s, e) => copied = e.Item.Name;
            bool failed = false;
            string[] files = Directory.GetFiles(Consts.LocalShapeLibrariesDirectory, "*", SearchOption.AllDirectories);
            using (OnDialog<Form>(form => { failed = true; form.Close(); }, "MessageBoxForm"))
            {
                pane.AddShape();
                WaitFor(() => failed);
            }
            foreach (string file in Directory.GetFiles(Consts.LocalShapeLibrariesDirectory, "*", SearchOption.AllDirectories).Except(files))
                File.Delete(file);

            Assert.Equal(shape.Name, copied);
            // The library then cannot take it: a new category's config is written with its icon size in a hidden format
            // and refused when read back, which the pane reports.
            Assert.True(failed);
        }

        [Theory]
        [InlineData(true)]  // the library shape
        [InlineData(false)] // a trial-locked one: the trial note shape instead
        public void DoubleClickedLibraryShapeIsInsertedIntoTheSlide(bool isAvailable)
        {
            shape.Copy();
            string format;
            Stream data = ClipboardHelper.GetShapeData(out format);
            // A library shape as the model gives it (no local category can be made here, see above).
            IShape libraryShape = (IShape)new ShapeStub(new Dictionary<string, object>
            {
                { "Data", data }, { "DataFormat", format }, { "EditShapeName", string.Empty }, { "Position", (PointF?)new PointF(50, 60) },
            }).GetTransparentProxy();

            typeof(global::Lantevex.QuataTor.UI.ShapeLibraryTaskPane.ShapeLibraryTaskPane).GetMethod("OnShapeDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(pane.Controls[0], new object[] { libraryShape, isAvailable });

            Shape inserted = Slide.Shapes[Slide.Shapes.Count];
            Assert.Equal(isAvailable ? shape.Name : "Note", inserted.Name);
            // At the saved position, moved off a shape of the same size there.
            Assert.Equal(isAvailable ? new PointF(62, 72) : new PointF(50, 60), new PointF(inserted.Left, inserted.Top));
        }

        [Fact]
        public void FocusEnteringTheShownPaneGoesToTheViewerAndTheSharedTabOffersCreate()
        {
            using (var form = new Form())
            {
                var before = new TextBox();
                form.Controls.Add(pane);
                form.Controls.Add(before);
                form.Show();
                var taskPane = (global::Lantevex.QuataTor.UI.ShapeLibraryTaskPane.ShapeLibraryTaskPane)pane.Controls[0];
                var navigator = All<KryptonNavigator>(taskPane).Single();
                navigator.SelectedPage = navigator.Pages[navigator.Pages.Count - 1];
                before.Select();

                // As a click on the library's tab does: under Mono this re-entered the pane until the stack ran out.
                navigator.SelectedPage = navigator.Pages[0];

                Assert.True(WaitFor(() => All<ShapeLibraryViewControl>(taskPane).Any(v => v.ContainsFocus)));
                // The pane gave the Shared tab its online collection: Create is offered at once.
                Assert.True(All<KryptonButton>(All<SharedShapesView>(taskPane).Single()).Single(b => b.Text == Strings.ShapeLibraryCreateButton).Enabled);
            }
        }

        [Fact]
        public void PaneTakesTheChosenOfficeSchemeAtOnce()
        {
            using var form = new Form { Controls = { pane } };
            form.Show();
            var taskPane = (global::Lantevex.QuataTor.UI.ShapeLibraryTaskPane.ShapeLibraryTaskPane)pane.Controls[0];

            // The download strip's link and button and the Shared tab's options, as drawn on the pane's background.
            var strip = All<DownloadLinkPanel>(taskPane).First();
            var link = All<KryptonLinkLabel>(strip).Single();
            var button = All<KryptonButton>(strip).Single();
            Color buttonColor = button.BackColor;
            var option = All<KryptonRadioButton>(All<SharedShapesView>(taskPane).Single()).First();
            Color optionColor = option.ForeColor;
            // A library's viewer: its painters take the new palette after the pane has handled the change, so the viewer
            // has to be drawn again once the change is done.
            var viewer = All<BusyIndicator>(taskPane).First();
            bool painted = false;
            viewer.Paint += (s, e) => painted = true;
            WaitFor(() => painted);

            painted = false;
            Module.RaiseOfficeColorSchemeChanged(OfficeColorScheme.Black);
            Assert.True(WaitFor(() => painted));
            Assert.Equal(new DarkPalette().GetBackgroundColor(), taskPane.BackColor);
            Color lightText = Color.FromArgb(218, 218, 218);
            Assert.Equal(lightText.ToArgb(), link.ForeColor.ToArgb());
            Assert.Equal(lightText.ToArgb(), option.ForeColor.ToArgb());

            painted = false;
            Module.RaiseOfficeColorSchemeChanged(OfficeColorScheme.Blue);
            Assert.True(WaitFor(() => painted));
            // An Office palette, which has no background of its own: the system's light one.
            Assert.Equal(SystemColors.Control, taskPane.BackColor);
            Assert.Equal(SystemColors.ControlText.ToArgb(), link.ForeColor.ToArgb());
            Assert.Equal(optionColor, option.ForeColor);
            Assert.Equal(buttonColor, button.BackColor);
        }

        /// <summary>An interface whose property getters answer from a dictionary.</summary>
        private sealed class ShapeStub : RealProxy
        {
            private readonly Dictionary<string, object> values;

            public ShapeStub(Dictionary<string, object> values) : base(typeof(IShape)) { this.values = values; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(values[call.MethodName.Substring("get_".Length)], null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
