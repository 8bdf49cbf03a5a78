/*
 * Shows a fixed-size trial notice dialog with a title and a message, whose text the caller sets
 * through TitleText and BodyText, above a row of three buttons. Buy License passes
 * Consts.BuyLicenseUrl to Utils.Execute. Enter License Code only raises EnterLicenseCodeClick for
 * a subscriber to act on. The OK button ends a modal showing with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.UI.Resources;

// ReSharper disable InconsistentNaming
// ReSharper disable MemberInitializersOnSeparateLines

namespace Lantevex.QuataTor.UI.Licensing
{
    public class TrialNoteForm : AutoSizeForm
    {
        /// <summary>
        /// Backing delegate for EnterLicenseCodeClick. It stays null until a handler is added.
        /// </summary>
        private EventHandler enterLicenseCodeClick;

        private IContainer components;
        private KryptonPanel kpMain;
        private KryptonGroup kgContent;
        private FlowLayoutPanel flpButtons;
        private KryptonButton kbCancel;
        private KryptonButton kbEnterLicenseCode;
        private KryptonButton kbBuyLicense;
        private ButtonTablePanel tlpContent;
        private AutoSizeWrapLabel kgMessage;
        private AutoSizeWrapLabel kgTitle;
        private ButtonTablePanel tlpMain;

        public TrialNoteForm()
        {
            // This call must come first because it creates the buttons used on the next lines.
            // ApplyLocalization then replaces the designer's English captions.
            InitializeComponent();

            kbBuyLicense.Values.Image = QuataTor.UI.Resources.Resources.GetIconImage10();
            kbEnterLicenseCode.Values.Image = QuataTor.UI.Resources.Resources.GetIconImage11();
            ApplyLocalization();
        }

        public event EventHandler EnterLicenseCodeClick
        {
            add { enterLicenseCodeClick += value; }
            remove { enterLicenseCodeClick -= value; }
        }

        public string TitleText
        {
            get => kgTitle.Text;
            set => kgTitle.Text = value;
        }

        public string BodyText
        {
            get => kgMessage.Text;
            set => kgMessage.Text = value;
        }

        /// <summary>
        /// The ?. makes this a no-op when there are no subscribers. It does not close the dialog.
        /// </summary>
        protected void OnEnterLicenseCodeClick()
        {
            enterLicenseCodeClick?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyLocalization()
        {
            kbBuyLicense.Text = Strings.BuyLicenseButton;
            kbEnterLicenseCode.Text = Strings.EnterLicenseCodeButton;
            // kbCancel carries DialogResult.Cancel and is both AcceptButton and CancelButton, so
            // Enter, Esc and a click all return Cancel from ShowDialog.
            kbCancel.Text = Strings.OkButton;
        }

        /// <summary>
        /// The dialog stays open after this, so the user can still enter a code or press OK.
        /// </summary>
        private void kbBuyLicense_Click(object sender, EventArgs e) => Utils.Execute(Consts.BuyLicenseUrl);

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            kpMain = new KryptonPanel();
            tlpMain = new ButtonTablePanel();
            kgContent = new KryptonGroup();
            tlpContent = new ButtonTablePanel();
            kgMessage = new AutoSizeWrapLabel();
            kgTitle = new AutoSizeWrapLabel();
            flpButtons = new FlowLayoutPanel();
            kbCancel = new KryptonButton();
            kbEnterLicenseCode = new KryptonButton();
            kbBuyLicense = new KryptonButton();
            ((ISupportInitialize)kpMain).BeginInit();
            kpMain.SuspendLayout();
            tlpMain.SuspendLayout();
            ((ISupportInitialize)kgContent).BeginInit();
            ((ISupportInitialize)kgContent.Panel).BeginInit();
            kgContent.Panel.SuspendLayout();
            kgContent.SuspendLayout();
            tlpContent.SuspendLayout();
            flpButtons.SuspendLayout();
            SuspendLayout();
            // 
            // kpMain
            // 
            kpMain.AutoSize = true;
            kpMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            kpMain.Controls.Add(tlpMain);
            kpMain.Dock = DockStyle.Top;
            kpMain.Location = new Point(0, 0);
            kpMain.Name = "kpMain";
            kpMain.Size = new Size(354, 141);
            kpMain.TabIndex = 1;
            // 
            // tlpMain
            // 
            tlpMain.AutoSize = true;
            tlpMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpMain.BackColor = Color.Transparent;
            tlpMain.ColumnCount = 1;
            tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlpMain.Controls.Add(kgContent, 0, 0);
            tlpMain.Controls.Add(flpButtons, 0, 1);
            tlpMain.Dock = DockStyle.Top;
            tlpMain.Location = new Point(0, 0);
            tlpMain.Name = "tlpMain";
            tlpMain.Padding = new Padding(9);
            tlpMain.RowCount = 2;
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            tlpMain.Size = new Size(354, 141);
            tlpMain.TabIndex = 1;
            // 
            // kgContent
            // 
            kgContent.AutoSize = true;
            kgContent.Dock = DockStyle.Top;
            kgContent.Location = new Point(12, 12);
            kgContent.Name = "kgContent";
            kgContent.Panel.Controls.Add(tlpContent);
            kgContent.Size = new Size(330, 87);
            kgContent.TabIndex = 2;
            // 
            // tlpContent
            // 
            tlpContent.AutoSize = true;
            tlpContent.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpContent.BackColor = Color.Transparent;
            tlpContent.ColumnCount = 1;
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlpContent.Controls.Add(kgMessage, 0, 1);
            tlpContent.Controls.Add(kgTitle, 0, 0);
            tlpContent.Dock = DockStyle.Top;
            tlpContent.Location = new Point(0, 0);
            tlpContent.Name = "tlpContent";
            tlpContent.Padding = new Padding(9);
            tlpContent.RowCount = 2;
            tlpContent.RowStyles.Add(new RowStyle());
            tlpContent.RowStyles.Add(new RowStyle());
            tlpContent.Size = new Size(328, 85);
            tlpContent.TabIndex = 4;
            // 
            // kgMessage
            // 
            kgMessage.Dock = DockStyle.Top;
            kgMessage.Font = new Font("Segoe UI", 9f);
            kgMessage.ForeColor = Color.FromArgb(30, 57, 91);
            kgMessage.Location = new Point(12, 43);
            kgMessage.Margin = new Padding(3);
            kgMessage.Name = "kgMessage";
            kgMessage.Size = new Size(304, 30);
            kgMessage.Text = "Message";
            // 
            // kgTitle
            // 
            kgTitle.Dock = DockStyle.Top;
            kgTitle.Font = new Font("Segoe UI", 13.5f, FontStyle.Bold);
            kgTitle.ForeColor = Color.FromArgb(30, 57, 91);
            kgTitle.LabelStyle = LabelStyle.TitleControl;
            kgTitle.Location = new Point(12, 9);
            kgTitle.Margin = new Padding(3, 0, 3, 6);
            kgTitle.Name = "kgTitle";
            kgTitle.Size = new Size(304, 25);
            kgTitle.Text = "Title";
            // 
            // flpButtons
            // 
            flpButtons.AutoSize = true;
            flpButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flpButtons.Controls.Add(kbCancel);
            flpButtons.Controls.Add(kbEnterLicenseCode);
            flpButtons.Controls.Add(kbBuyLicense);
            flpButtons.Dock = DockStyle.Top;
            flpButtons.FlowDirection = FlowDirection.RightToLeft;
            flpButtons.Location = new Point(9, 102);
            flpButtons.Margin = new Padding(0);
            flpButtons.Name = "flpButtons";
            flpButtons.Size = new Size(336, 30);
            flpButtons.TabIndex = 7;
            flpButtons.WrapContents = false;
            // 
            // kbCancel
            // 
            kbCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            kbCancel.AutoSize = true;
            kbCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            kbCancel.DialogResult = DialogResult.Cancel;
            kbCancel.Location = new Point(283, 3);
            kbCancel.Name = "kbCancel";
            kbCancel.Size = new Size(50, 24);
            kbCancel.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
            kbCancel.TabIndex = 0;
            kbCancel.Values.Text = "OK";
            // 
            // kbEnterLicenseCode
            // 
            kbEnterLicenseCode.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            kbEnterLicenseCode.AutoSize = true;
            kbEnterLicenseCode.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            kbEnterLicenseCode.Location = new Point(153, 3);
            kbEnterLicenseCode.Name = "kbEnterLicenseCode";
            kbEnterLicenseCode.Size = new Size(124, 24);
            kbEnterLicenseCode.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
            kbEnterLicenseCode.TabIndex = 9;
            kbEnterLicenseCode.Values.Text = "Enter License Code";
            kbEnterLicenseCode.Click += (sender, e) => OnEnterLicenseCodeClick();
            // 
            // kbBuyLicense
            // 
            kbBuyLicense.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            kbBuyLicense.AutoSize = true;
            kbBuyLicense.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            kbBuyLicense.Location = new Point(52, 3);
            kbBuyLicense.Name = "kbBuyLicense";
            kbBuyLicense.Size = new Size(95, 24);
            kbBuyLicense.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
            kbBuyLicense.TabIndex = 8;
            kbBuyLicense.Values.Text = "Buy License";
            kbBuyLicense.Click += kbBuyLicense_Click;
            // 
            // TrialNoteForm
            // 
            AcceptButton = kbCancel;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            CancelButton = kbCancel;
            ClientSize = new Size(354, 160);
            Controls.Add(kpMain);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(370, 39);
            Name = "TrialNoteForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Trial";
            ((ISupportInitialize)kpMain).EndInit();
            kpMain.ResumeLayout(false);
            kpMain.PerformLayout();
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            ((ISupportInitialize)kgContent.Panel).EndInit();
            kgContent.Panel.ResumeLayout(false);
            kgContent.Panel.PerformLayout();
            ((ISupportInitialize)kgContent).EndInit();
            kgContent.ResumeLayout(false);
            tlpContent.ResumeLayout(false);
            flpButtons.ResumeLayout(false);
            flpButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
