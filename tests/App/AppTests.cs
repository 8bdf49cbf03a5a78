/*
 * Two end-to-end checks run against a live PowerPoint instance and the add-in's licensing types.
 * The first builds the ribbons into a component container and updates them from the selected
 * shapes. It checks that a shape tagged QT_ALIGN shows only the Shape tab and presses the button
 * matching the tag. It also checks that clicking another button rewrites the tag and raises one
 * activation and one deactivation. The second checks that each of three validators refuses a
 * well-formed key and that the licence dialog then reports the product as not activated.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace Lantevex.QuataTor.Tests.App
{
    public class AppTests
    {
        [Fact]
        public void RibbonShowsTheTabOfATaggedShapeAndAButtonWritesItsSetting()
        {
            var app = new Microsoft.Office.Interop.PowerPoint.Application();
            Presentation presentation = app.Presentations.Add(MsoTriState.msoTrue);
            Slide slide = presentation.Slides.AddSlide(1, null);
            using (new ADXAddinModule { HostApplication = app, HostVersion = "16.0" })
            using (var container = new Container())
            {
                Shape shape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 10, 10, 50, 50);
                shape.Tags.Add("QT_ALIGN", "1");
                shape.Select();
                var ribbons = new RibbonHost();
                int activated = 0, deactivated = 0;
                ribbons.add_Activated((s, e) => activated++);
                ribbons.add_Deactivated((s, e) => deactivated++);
                ribbons.BuildRibbons(container, new ImageList());

                // The tabs and buttons asserted on below are looked up in the container that
                // BuildRibbons was given.
                ribbons.UpdateRibbons(ShapeSource.GetSelectedShapes());
                Assert.Equal(new[] { "Shape" }, container.Components.OfType<ADXRibbonTab>().Where(t => t.Visible).Select(t => t.Caption));
                var buttons = container.Components.OfType<ADXRibbonButton>().ToList();
                Assert.True(buttons.Single(b => b.Caption == "Align left").Pressed);

                buttons.Single(b => b.Caption == "Align right").Click();
                // The tag value "1" made Align left pressed, and clicking Align right writes "3"
                // in its place.
                Assert.Equal("3", shape.Tags["QT_ALIGN"]);
                Assert.Equal(new[] { 1, 1 }, new[] { activated, deactivated });
            }
        }

        [Fact]
        public void NoValidatorAcceptsAKeyAndTheAboutDialogShowsNotActivated()
        {
            foreach (ILicenseValidator validator in new ILicenseValidator[] { new LicenseValidator(), new LicenseKeyValidator(), new RegistrationValidator() })
            {
                Assert.False(validator.ValidateKey("Ann Example", "PABCD-EFGHJ-KLMNP-QRSTU"));
                Assert.Equal(LicenseStatus.None, validator.LicenseState);
            }
            using (var dialog = new LicenseDialog())
                Assert.Equal(Lantevex.QuataTor.App.Localization.Resources.ProductNotActivated, dialog.Controls.Find("itemStateDetailsLabel", true).Single().Text);
        }
    }
}
