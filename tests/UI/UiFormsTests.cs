/*
 * Tests the account, license, about and other dialogs by creating them directly and disposing each
 * through using. Private controls and handlers are reached by reflection through Field and
 * PressEnter, and All walks the whole control tree. Fake repositories from the core tests back the
 * account and license managers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.Licensing;
using Lantevex.QuataTor.Core.Account;
using Lantevex.QuataTor.Core.Licensing;
using Lantevex.QuataTor.Tests.Core;
using Lantevex.QuataTor.UI.About;
using Lantevex.QuataTor.UI.Account;
using Lantevex.QuataTor.UI.Licensing;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls.Forms;
using Lantevex.QuataTor.UI.SmartExtension.SmartResize;
using Xunit;

namespace Lantevex.QuataTor.Tests.UI
{
    [Collection("UI")]
    public class UiFormsTests
    {
        [Fact]
        public void AccountFormAsksTheServerOnlyForAValidEmailAndPassword()
        {
            using (var form = new AccountForm { AccountManager = new AccountManager(new FakeAccountRepository()) })
            {
                // The password is long enough but the address is incomplete, so Enter leaves the
                // login button disabled.
                Field<TextBox>(form, "_loginPassword").Text = "1234567";
                Field<TextBox>(form, "_loginEmailAddress").Text = "ann@";
                PressEnter(form);
                Assert.False(Field<Button>(form, "_loginAccount").Enabled);

                // Spaces around a complete address still enable the button.
                Field<TextBox>(form, "_loginEmailAddress").Text = " ann@example.com ";
                Assert.True(Field<Button>(form, "_loginAccount").Enabled);
                // The request now goes to the repository, which refuses it in this fake.
                var e = Assert.Throws<TargetInvocationException>(() => PressEnter(form));
                Assert.IsType<NotSupportedException>(e.InnerException);
            }
        }

        [Fact]
        public void AccountFormCountsDownToTheSevenCharacterPassword()
        {
            using (var form = new AccountForm())
            {
                Field<TextBox>(form, "_createEmailAddress").Text = "ann@example.com";
                Field<TextBox>(form, "_createAccountName").Text = "Ann";
                // Trimmed to six characters, which is one short of seven.
                Field<TextBox>(form, "_createPasswordConfirm").Text = " 123456 ";
                Assert.Equal("(1 left)", Field<Label>(form, "_lblCreatePassLength").Text);
                Assert.False(Field<Button>(form, "_createAccount").Enabled);

                Field<TextBox>(form, "_createPasswordConfirm").Text = "1234567";
                Assert.Equal(Strings.OkButton, Field<Label>(form, "_lblCreatePassLength").Text);
                Assert.True(Field<Button>(form, "_createAccount").Enabled);
            }
        }

        [Fact]
        public void EnterLicenseFormStaysOpenAndSaysWhyWhenTheManagerRefusesTheCode()
        {
            var manager = new AppLicenseManager(new FakeSettingsRepository());
            using (var form = new EnterLicenseForm())
            {
                string[] asked = null;
                // As the add-in module validates.
                form.LicenseDataValidating += (s, e) =>
                {
                    asked = new[] { e.LicenseName, e.LicenseCode };
                    IAppLicenseDetails details;
                    e.IsValid = manager.ActivateFullVersion(e.LicenseName, e.LicenseCode, out details);
                    e.LicenseDetails = details;
                };
                form.Show();
                TextBox[] boxes = All<TextBox>(form).ToArray();
                boxes[0].Text = " Ann Example ";
                boxes[1].Text = "PABCD-EFGHJ-KLMNP-QRSTU";
                ((Button)form.AcceptButton).PerformClick();

                Assert.Equal(new[] { "Ann Example", "PABCD-EFGHJ-KLMNP-QRSTU" }, asked);
                Assert.Contains(All<Label>(form), l => l.Text == Strings.LicenseCodeInvalid);
                // DialogResult None keeps the form open after the refused code.
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.False(manager.IsActivated);
            }
        }

        [Fact]
        public void AboutFormOffersTheLicenseCodeWhileTheTrialRuns()
        {
            using (var form = new AboutForm(new AppLicenseManager(new FakeSettingsRepository())))
            {
                bool clicked = false;
                form.EnterLicenseCodeClick += (s, e) => clicked = true;
                form.Show();
                // The button is found by its localized text, and Single fails if there is not
                // exactly one.
                Button enter = All<Button>(form).Single(b => b.Text == Strings.EnterLicenseCodeButton);
                Assert.True(enter.Enabled);
                enter.PerformClick();
                Assert.True(clicked);
                Assert.Contains(All<Label>(form), l => l.Text.StartsWith(Strings.LicenseTrial));
            }
        }

        [Fact]
        public void DialogsOpenAsWideAsTheTextsAndButtonsTheyShow()
        {
            Form[] forms =
            {
                new AboutForm(new AppLicenseManager(new FakeSettingsRepository())), new AccountForm(), new AddOnlineLibraryForm(null),
                new SmartResizeShapeGroupSettingsForm(), new TrialNoteForm(), new EnterLicenseForm()
            };
            foreach (Form form in forms)
                using (form)
                {
                    form.Show();
                    // Only visible buttons and auto-size labels are checked, since these must fit
                    // their own text.
                    foreach (Control c in All<Control>(form).Where(c => c.Visible && (c is ButtonBase || c is Label && c.AutoSize)))
                    {
                        // Maps the control to the form's client coordinates through screen space,
                        // so nested controls compare correctly. Each control must lie inside the
                        // client area and be at least as wide as its preferred size (labels) or
                        // its measured text (buttons).
                        Rectangle bounds = form.RectangleToClient(c.RectangleToScreen(c.ClientRectangle));
                        Assert.True(form.ClientRectangle.Contains(bounds) && c.Width >= (c is Label ? c.PreferredSize : TextRenderer.MeasureText(c.Text, c.Font)).Width, form.GetType().Name + " cuts " + c.Text);
                    }
                }
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField returns null for a missing name, so a renamed field fails here with
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static void PressEnter(AccountForm form)
        {
            // Calls the private key handler directly, as if Enter were pressed in the login box.
            typeof(AccountForm).GetMethod("OnLoginKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { form, new KeyEventArgs(Keys.Enter) });
        }

        private static System.Collections.Generic.IEnumerable<T> All<T>(Control parent) where T : Control
        {
            // Depth first: each control comes before its own descendants, and every level is
            // visited.
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (T inner in All<T>(c))
                    yield return inner;
            }
        }
    }
}
