/*
 * Builds the licence entry dialog and hands the decision to its listeners. Activate trims the name
 * and code, raises LicenseDataValidating, and either confirms and closes with OK or keeps the form
 * open with the reason in the status line and the upgrade button shown when the details allow it.
 * The upgrade button raises UpgradeButtonClicked with the current fields. DialogLayout arranges
 * this form and the about form alike.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.Licensing;
using Lantevex.QuataTor.UI.Common.Utilities;

namespace Lantevex.QuataTor.UI.Licensing
{
    /// <summary>
    /// Asks for the licence name and code. The handlers of LicenseDataValidating decide whether they are valid;
    /// the form closes with OK only then, and otherwise says why the code was refused.
    /// </summary>
    public class EnterLicenseForm : Form
    {
        private readonly KryptonTextBox licenseName = new KryptonTextBox();
        private readonly KryptonTextBox licenseCode = new KryptonTextBox();
        private readonly KryptonLabel status = new KryptonLabel();
        private readonly KryptonButton activate = new KryptonButton();
        private readonly KryptonButton upgrade = new KryptonButton();

        public event EventHandler<LicenseDataValidatingEventArgs> LicenseDataValidating;

        public event EventHandler<LicenseDataEventArgs> UpgradeButtonClicked;

        public EnterLicenseForm()
        {
            Text = Strings.EnterLicenseDialogTitle;
            activate.Text = Strings.EnterLicenseActivateButton;
            upgrade.Text = Strings.BuyUpgradeButton;
            // Hidden until a refused code turns out to be upgradable.
            upgrade.Visible = false;
            activate.Click += (s, e) => Activate();
            upgrade.Click += (s, e) => OnUpgradeButtonClicked();
            KryptonButton cancel = new KryptonButton { Text = Strings.CancelButton, DialogResult = DialogResult.Cancel };
            // Enter runs Activate; the activate button has no DialogResult, so the form stays open
            // unless Activate sets OK.
            AcceptButton = activate;
            CancelButton = cancel;
            DialogLayout.Build(this, new Button[] { upgrade, activate, cancel },
                new Control[] { new KryptonLabel { Text = Strings.EnterLicenseLabel } },
                new Control[] { new KryptonLabel { Text = Strings.EnterLicenseNameLabel }, licenseName },
                new Control[] { new KryptonLabel { Text = Strings.EnterLicenseCodeLabel }, licenseCode },
                new Control[] { status });
        }

        private void Activate()
        {
            LicenseDataValidatingEventArgs e = new LicenseDataValidatingEventArgs(licenseName.Text.Trim(), licenseCode.Text.Trim());
            if (LicenseDataValidating != null)
                LicenseDataValidating(this, e);
            if (e.IsValid)
            {
                Dialogs.ShowInfoMessageBox(this, Strings.FullVersionActivated);
                // Setting DialogResult closes the modal dialog with OK.
                DialogResult = DialogResult.OK;
                return;
            }
            IAppLicenseDetails details = e.LicenseDetails;
            bool canUpgrade = details != null && details.CanUpgrade;
            // The button is shown or hidden on every refused attempt, so it disappears again after
            // a later code that cannot be upgraded.
            upgrade.Visible = canUpgrade;
            // Reasons are checked in order: no details, blacklisted, expired, upgradable, old. An
            // expired code that could be upgraded shows the expired text while the upgrade button
            // is still visible.
            status.Text = details == null ? Strings.LicenseCodeInvalid
                : details.IsBlacklisted ? Strings.LicenseCodeBlacklisted
                : details.IsExpired ? Strings.LicenseCodeExpired
                : canUpgrade ? Strings.LicenseCodeUpgradeOffer
                : details.IsOld ? Strings.LicenseCodeOld : Strings.LicenseCodeInvalid;
        }

        /// <summary>
        /// Sends the fields as they are now, trimmed, which may differ from the values last
        /// validated.
        /// </summary>
        protected void OnUpgradeButtonClicked()
        {
            if (UpgradeButtonClicked != null)
                UpgradeButtonClicked(this, new LicenseDataEventArgs(licenseName.Text.Trim(), licenseCode.Text.Trim()));
        }
    }

    /// <summary>
    /// Lays out the small dialogs: rows of one text, or of a label and its field, above a row of buttons.
    /// </summary>
    internal static class DialogLayout
    {
        /// <summary>
        /// Makes the form a fixed, non-resizable dialog centred on its parent that sizes itself to
        /// its content, then fills a two-column table row by row and puts the buttons in a last row
        /// spanning both columns.
        /// </summary>
        public static void Build(Form form, Button[] buttons, params Control[][] rows)
        {
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ButtonTablePanel layout = new ButtonTablePanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // The button panel flows right to left, so adding the buttons from last to first
            // leaves them in array order, right-aligned; e.g. upgrade, activate, cancel with
            // cancel rightmost.
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                buttons[i].AutoSize = true;
                buttonPanel.Controls.Add(buttons[i]);
            }
            foreach (Control[] row in rows)
            {
                layout.Controls.Add(row[0]);
                // A row of one control spans both columns; otherwise the first two controls fill
                // the label and field cells and any further ones are not added.
                if (row.Length == 1)
                    layout.SetColumnSpan(row[0], 2);
                else
                {
                    row[1].Width = 250;
                    layout.Controls.Add(row[1]);
                }
            }
            layout.Controls.Add(buttonPanel);
            // ButtonTablePanel counts spanning controls in its preferred width, so the button row
            // is not cut off.
            layout.SetColumnSpan(buttonPanel, 2);
            KryptonPanel panel = new KryptonPanel { Dock = DockStyle.Fill, AutoSize = true };
            panel.Controls.Add(layout);
            form.Controls.Add(panel);
        }
    }
}
