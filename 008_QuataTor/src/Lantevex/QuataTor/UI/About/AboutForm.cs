/*
 * Builds the about dialog from localised texts and the licence manager's state. The constructor
 * lays out the rows with DialogLayout, then subscribes to IsActivatedChanged and fills the licence
 * row once; each later change refills it through UpdateLicense, and Dispose unsubscribes. The
 * enter-code button only raises EnterLicenseCodeClick, leaving the listener to open the entry
 * dialog.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.Licensing;
using Lantevex.QuataTor.UI.Licensing;

namespace Lantevex.QuataTor.UI.About
{
    /// <summary>
    /// Shows the version, the copyright and the licence state; the enter-code button is offered while the full
    /// version is not activated, and the licence text follows activation while the form is open.
    /// </summary>
    public class AboutForm : Form
    {
        private readonly IAppLicenseManager licenseManager;
        private readonly KryptonLabel license = new KryptonLabel();
        private readonly KryptonButton enterLicenseCode = new KryptonButton();

        public event EventHandler EnterLicenseCodeClick;

        public AboutForm(IAppLicenseManager licenseManager)
        {
            if (licenseManager == null)
                throw new ArgumentNullException("licenseManager");
            this.licenseManager = licenseManager;
            Text = Strings.AboutDialogTitle;
            enterLicenseCode.Text = Strings.EnterLicenseCodeButton;
            enterLicenseCode.Click += (s, e) => OnEnterLicenseCodeClick();
            KryptonButton close = new KryptonButton { Text = Strings.CloseButton, DialogResult = DialogResult.Cancel };
            CancelButton = close;
            // Every row here has one control, so each spans both columns; the buttons appear in
            // array order at the right.
            DialogLayout.Build(this, new Button[] { enterLicenseCode, close },
                new Control[] { new KryptonLabel { Text = Consts.AppName, LabelStyle = LabelStyle.TitleControl } },
                new Control[] { new KryptonLabel { Text = Strings.AppVersion + " " + Consts.AppVersion } },
                new Control[] { new KryptonLabel { Text = Strings.AppCopyright } },
                new Control[] { new KryptonLabel { Text = Strings.AboutLegalNotice } },
                new Control[] { license });
            // The subscription is undone in Dispose, so the manager no longer holds the form or
            // updates its controls after it is disposed.
            licenseManager.IsActivatedChanged += OnIsActivatedChanged;
            UpdateLicense();
        }

        /// <summary>
        /// Raises the event only; the form neither opens another dialog nor closes.
        /// </summary>
        protected void OnEnterLicenseCodeClick()
        {
            if (EnterLicenseCodeClick != null)
                EnterLicenseCodeClick(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                licenseManager.IsActivatedChanged -= OnIsActivatedChanged;
            base.Dispose(disposing);
        }

        private void OnIsActivatedChanged(object sender, EventArgs e)
        {
            UpdateLicense();
        }

        private void UpdateLicense()
        {
            bool activated = licenseManager.IsActivated;
            // Activated shows the licence name after LicenseDetails; otherwise the trial text and
            // its call to action, joined by ". ".
            license.Text = activated ? Strings.LicenseDetails + ": " + licenseManager.LicenseDetails.LicenseName : Strings.LicenseTrial + ". " + Strings.LicenseTrialCallToAction;
            enterLicenseCode.Enabled = !activated;
        }
    }
}
