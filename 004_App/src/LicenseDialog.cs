/*
 * Shows an about-style dialog with the product name, two links and the current license state, and
 * keeps the state text current while the dialog is open. The constructor builds the controls,
 * fills the fixed labels from RuntimePaths and draws the license state once. It then subscribes to
 * StrategySelector's license-changed notice, and FormClosed removes that subscription.
 * UpdateLicenseInfoDisplay reads the singleton's LicenseState and ActivationKey and passes the key
 * to GetLicenseStateDetails, which calls GetLicenseKeyDetails for the version part. One context
 * menu copies or opens the link that raised it; the other starts the subscription manager and is
 * suppressed when there is no license.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.App.Common;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.App.Localization;
using Lantevex.QuataTor.App.Utilities;

/// <summary>
/// This Dialog displays the product name, version, copyright info and status
/// about the current added-in state.
/// </summary>
internal sealed class LicenseDialog : Form
{
	private IContainer components;
	private KryptonPanel kryptonPanel1;
	private KryptonGroup itemStateGroup;
	private KryptonLabel itemStateDetailsLabel;
	private KryptonLabel itemStateLabel;
	private KryptonLabel itemActivationLabel;
	private KryptonWrapLabel itemCopyrightLabel;
	private KryptonLinkLabel itemVersionLink;
	private KryptonLinkLabel copyrightHyperlink;
	private KryptonLabel itemTrialLabel;
	private KryptonLabel itemVersionLabel;
	private KryptonLabel itemTrialDetailsLabel;
	private KryptonLabel itemCopyrightDetailsLabel;
	private PictureBox itemSplashImage;
	private KryptonLabel itemProductNameLabel;
	private KryptonBorderEdge kryptonBorderEdge1;
	private KryptonPanel kryptonPanel2;
	private KryptonButton itemCloseButton;
	private KryptonContextMenu kryptonContextMenu1;
	private KryptonContextMenuItems kryptonContextMenuItems1;
	private KryptonContextMenuItem kryptonContextMenuItem1;
	private KryptonContextMenuItem kryptonContextMenuItem2;
	private KryptonContextMenu ui_menu_items_menu;
	private KryptonContextMenuItems kryptonContextMenuItems2;
	private KryptonContextMenuItem ui_license_details_menu_item;
	private TableLayoutPanel tableLayoutPanel1;
	private FlowLayoutPanel flowLayoutPanel1;

	/// <summary>
	/// Initializes a new instance of the <see cref="LicenseDialog"/> class.
	/// </summary>
	public LicenseDialog()
	{
		// This must run first, because the label and menu fields set below are only created inside
		// InitializeComponent.
		InitializeComponent();

		itemProductNameLabel.Text = RuntimePaths.CompanyFolder;
		// The machine id goes into a format string, and the result is the text that
		// itemVersionLink_Click later sends along with the product name.
		itemCopyrightDetailsLabel.Text = string.Format(Resources.AboutDialog_TimeLeftFormatString, RuntimePaths.MachineId);
		copyrightHyperlink.Text = RuntimePaths.ServerRoot;
		itemVersionLink.Text = RuntimePaths.TempFileName;
		if (Lantevex.QuataTor.App.Common.VersionManager.PowerPointMajorVersion < 15)
		{
			kryptonContextMenuItem2.Image = PropertyValues.SubscriptionIconSmall();
		}
		else
		{
			kryptonContextMenuItem2.Image = PropertyValues.SubscriptionColoredIco();
		}

		// Fills the state labels once; later changes arrive through the handler subscribed on the
		// next line.
		UpdateLicenseInfoDisplay();

		// Declare to recieve information about when our license state has
		// changed throughout the extensibility life cycle:
		StrategySelector.GetInstance().SubscribeLicenseChanged(LicenseStateUpdatedEventHandler);
	}

	private void LicenseStateUpdatedEventHandler(object sender, EventArgs e)
	{
		UpdateLicenseInfoDisplay();
	}

	private void UpdateLicenseInfoDisplay()
	{
		// With no license the details get null, which GetLicenseStateDetails turns into the
		// not-activated text.
		if (StrategySelector.GetInstance().LicenseState == LicenseStatus.None)
		{
			itemStateLabel.Text = Resources.InvalidKeyDescription;
			itemStateDetailsLabel.Text = GetLicenseStateDetails(null);
			return;
		}

		itemStateLabel.Text = StrategySelector.GetInstance().LicenseState.ToString();
		itemStateDetailsLabel.Text = GetLicenseStateDetails(StrategySelector.GetInstance().ActivationKey);
	}

	/// <summary>
	/// A Length below 127 is read as a term: 1 gives the lifetime text, and 3, say, gives
	/// SubscriptionYears formatted with 3. A Length of 127 or more is treated as a trial and
	/// labelled by AddInVersion, and unknown groups get the none text.
	/// </summary>
	private string GetLicenseKeyDetails(ActivationKey pLicense)
	{
		string sOutputMessage = Resources.KeyDetailsFormatString;
		if (pLicense.Length < 127)
		{
			sOutputMessage = string.Format(sOutputMessage, pLicense.Length == 1 ? Strings.Lifetime : string.Format(Resources.SubscriptionYears,pLicense.Length));
		}
		else
		{
			string sSuffix;
			switch (pLicense.AddInVersion)
			{
				case VersionGroup.Version1and2:
					sSuffix = Strings.AddInVersion12;
					break;
				case VersionGroup.Version3:
					sSuffix = Strings.AddInVersion3;
					break;
				default:
					sSuffix = Strings.AddInVersionNone;
					break;
			}
			sOutputMessage = string.Format(sOutputMessage, string.Format(Resources.TrialLicenseFormat, sSuffix));
		}

		return sOutputMessage;
	}

	/// <summary>
	/// Only a non-null key whose status is Closed gets details, built as expiry text, then terms
	/// text, then versions text; anything else yields the not-activated text.
	/// </summary>
	private string GetLicenseStateDetails(ActivationKey pLicenseState)
	{
		if (pLicenseState != null &&
		    pLicenseState.LicenseStatus == LantevexLicenseStatus.Closed)
		{
			StringBuilder sMessage = new StringBuilder();
			// 0 and 255 each pick a fixed text; any other value, such as 30, is formatted into the
			// expiration text as it is.
			switch (pLicenseState.LicenseExpires)
			{
				case 0:
					sMessage.Append(Resources.LicenseNeverExpires);
					break;
				case 255:
					sMessage.Append(Resources.LicenseExpirationUnknown);
					break;
				default:
					sMessage.Append(string.Format(Resources.ExpirationDateAppend, pLicenseState.LicenseExpires));
					break;
			}

			// Only Free and Review append a terms text; other purchase types append nothing.
			switch (pLicenseState.LicenseTermsType)
			{
				case PurchaseType.Free:
					sMessage.Append(Resources.LicenseTypeSubscription);
					break;
				case PurchaseType.Review:
					sMessage.Append(Resources.LicenseTypePerpetual);
					break;
			}

			sMessage.Append(string.Format(Resources.VersionsStatus, GetLicenseKeyDetails(pLicenseState)));

			return sMessage.ToString();
		}

		return Resources.ProductNotActivated;
	}

	/// <summary>
	/// Close the dialog.
	/// </summary>
	/// <param name="sender">The object sending the event.</param>
	/// <param name="e">Event arguments.</param>
	private void CloseButton_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Handle when the hyper link label is clicked to show the website.
	/// </summary>
	/// <param name="sender">Event sender.</param>
	/// <param name="e">Event arguments.</param>
	private void copyrightHyperlink_Click(object sender, EventArgs e)
	{
		ArrayExtremes.OpenUrl(copyrightHyperlink.Text);
	}

	/// <summary>
	/// Open the version link, passing the product name and details along.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event arguments.</param>
	private void itemVersionLink_Click(object sender, EventArgs e)
	{
		ArrayExtremes.OpenUrl(itemVersionLink.Text, itemProductNameLabel.Text + Environment.NewLine + itemCopyrightDetailsLabel.Text,
			string.Empty);
	}

	private void kryptonContextMenuItem1_Click(object sender, EventArgs e)
	{
		// Caller is the control that opened the shared menu, so this routes to the matching link's
		// click handler and does nothing for any other caller.
		KryptonLinkLabel oCaller = kryptonContextMenu1.Caller as KryptonLinkLabel;

		if (oCaller == copyrightHyperlink)
		{
			copyrightHyperlink_Click(sender, e);
		}
		else if (oCaller == itemVersionLink)
		{
			itemVersionLink_Click(sender, e);
		}
	}

	/// <summary>
	/// Copies the text of whichever link opened the menu; a clipboard failure is logged rather than
	/// thrown, so the dialog stays open.
	/// </summary>
	private void kryptonContextMenuItem_Click(object sender, EventArgs e)
	{
		KryptonLinkLabel oCaller = kryptonContextMenu1.Caller as KryptonLinkLabel;

		if (oCaller != null)
		{
			try
			{
				Clipboard.SetText(oCaller.Text);
			}
			catch(Exception exception)
			{
				Logger.Error(Resources.FailedToSetClipboardText, exception);
			}
		}
	}

	private void ui_menu_items_menu_Opening(object sender, CancelEventArgs e)
	{
		// Cancelling keeps the subscription menu on the state labels from showing while there is
		// no license.
		e.Cancel = StrategySelector.GetInstance().LicenseState == LicenseStatus.None;
	}

	private void ContextMenuShowLicenseDetails_Click(object sender, EventArgs e)
	{
		// The boolean result of launching the subscription manager is reported to the user as an
		// info or error message.
		if (StrategySelector.GetInstance().LaunchSubscriptionManager())
		{
			Dialogs.ShowInfoMessage(Resources.SubscriptionManager_Started);
		}
		else
		{
			Dialogs.ShowErrorMessage(Resources.SubscriptionManager_Unable_To_Start);
		}
	}

	private void LicenseDialog_FormClosed(object sender, FormClosedEventArgs e)
	{
		// Removes the constructor's subscription so the handler stops running after the dialog
		// closes.
		StrategySelector.GetInstance().UnsubscribeLicenseChanged(LicenseStateUpdatedEventHandler);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// A one-column table stacks the white content panel above a bottom panel whose right-to-left
	/// flow puts Close at the right; Close is both accept and cancel button, and the form autosizes
	/// around the table.
	/// </summary>
	private void InitializeComponent()
	{
		this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
		this.itemStateGroup = new ComponentFactory.Krypton.Toolkit.KryptonGroup();
		this.itemStateDetailsLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.ui_menu_items_menu = new ComponentFactory.Krypton.Toolkit.KryptonContextMenu();
		this.kryptonContextMenuItems2 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
		this.ui_license_details_menu_item = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
		this.itemStateLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.itemActivationLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.itemCopyrightLabel = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
		this.itemVersionLink = new ComponentFactory.Krypton.Toolkit.KryptonLinkLabel();
		this.kryptonContextMenu1 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenu();
		this.kryptonContextMenuItems1 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
		this.kryptonContextMenuItem1 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
		this.kryptonContextMenuItem2 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
		this.copyrightHyperlink = new ComponentFactory.Krypton.Toolkit.KryptonLinkLabel();
		this.itemTrialLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.itemVersionLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.itemTrialDetailsLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.itemCopyrightDetailsLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.itemSplashImage = new System.Windows.Forms.PictureBox();
		this.itemProductNameLabel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
		this.kryptonBorderEdge1 = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
		this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
		this.itemCloseButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
		this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
		((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
		this.kryptonPanel1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.itemStateGroup)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.itemStateGroup.Panel)).BeginInit();
		this.itemStateGroup.Panel.SuspendLayout();
		this.itemStateGroup.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.itemSplashImage)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
		this.kryptonPanel2.SuspendLayout();
		this.tableLayoutPanel1.SuspendLayout();
		this.flowLayoutPanel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// kryptonPanel1
		// 
		this.kryptonPanel1.Controls.Add(this.itemStateGroup);
		this.kryptonPanel1.Controls.Add(this.itemActivationLabel);
		this.kryptonPanel1.Controls.Add(this.itemCopyrightLabel);
		this.kryptonPanel1.Controls.Add(this.itemVersionLink);
		this.kryptonPanel1.Controls.Add(this.copyrightHyperlink);
		this.kryptonPanel1.Controls.Add(this.itemTrialLabel);
		this.kryptonPanel1.Controls.Add(this.itemVersionLabel);
		this.kryptonPanel1.Controls.Add(this.itemTrialDetailsLabel);
		this.kryptonPanel1.Controls.Add(this.itemCopyrightDetailsLabel);
		this.kryptonPanel1.Controls.Add(this.itemSplashImage);
		this.kryptonPanel1.Controls.Add(this.itemProductNameLabel);
		this.kryptonPanel1.Controls.Add(this.kryptonBorderEdge1);
		this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
		this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
		this.kryptonPanel1.Margin = new System.Windows.Forms.Padding(0);
		this.kryptonPanel1.Name = "kryptonPanel1";
		this.kryptonPanel1.Size = new System.Drawing.Size(470, 313);
		this.kryptonPanel1.StateCommon.Color1 = System.Drawing.Color.White;
		this.kryptonPanel1.TabIndex = 1;
		// 
		// itemStateGroup
		// 
		this.itemStateGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.itemStateGroup.Location = new System.Drawing.Point(19, 242);
		this.itemStateGroup.Name = "itemStateGroup";
		// 
		// itemStateGroup.Panel
		// 
		this.itemStateGroup.Panel.Controls.Add(this.itemStateDetailsLabel);
		this.itemStateGroup.Panel.Controls.Add(this.itemStateLabel);
		this.itemStateGroup.Panel.Padding = new System.Windows.Forms.Padding(2);
		this.itemStateGroup.Size = new System.Drawing.Size(433, 49);
		this.itemStateGroup.TabIndex = 20;
		// 
		// itemStateDetailsLabel
		// 
		this.itemStateDetailsLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.itemStateDetailsLabel.KryptonContextMenu = this.ui_menu_items_menu;
		this.itemStateDetailsLabel.Location = new System.Drawing.Point(2, 25);
		this.itemStateDetailsLabel.Name = "itemStateDetailsLabel";
		this.itemStateDetailsLabel.Size = new System.Drawing.Size(427, 20);
		this.itemStateDetailsLabel.TabIndex = 21;
		this.itemStateDetailsLabel.Values.Text = "";
		// 
		// ui_menu_items_menu
		// 
		this.ui_menu_items_menu.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.kryptonContextMenuItems2});
		this.ui_menu_items_menu.Opening += new System.ComponentModel.CancelEventHandler(this.ui_menu_items_menu_Opening);
		// 
		// kryptonContextMenuItems2
		// 
		this.kryptonContextMenuItems2.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.ui_license_details_menu_item});
		// 
		// ui_license_details_menu_item
		// 
		this.ui_license_details_menu_item.Text = "&Manage Subscriptions...";
		this.ui_license_details_menu_item.Click += new System.EventHandler(this.ContextMenuShowLicenseDetails_Click);
		// 
		// itemStateLabel
		// 
		this.itemStateLabel.Dock = System.Windows.Forms.DockStyle.Top;
		this.itemStateLabel.KryptonContextMenu = this.ui_menu_items_menu;
		this.itemStateLabel.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.ItalicPanel;
		this.itemStateLabel.Location = new System.Drawing.Point(2, 2);
		this.itemStateLabel.Name = "itemStateLabel";
		this.itemStateLabel.Size = new System.Drawing.Size(427, 26);
		this.itemStateLabel.TabIndex = 20;
		this.itemStateLabel.Values.Text = "Version 1";
		// 
		// itemActivationLabel
		// 
		this.itemActivationLabel.Location = new System.Drawing.Point(19, 221);
		this.itemActivationLabel.Name = "itemActivationLabel";
		this.itemActivationLabel.Size = new System.Drawing.Size(155, 20);
		this.itemActivationLabel.TabIndex = 19;
		this.itemActivationLabel.Values.Text = "Product activation:";
		// 
		// itemCopyrightLabel
		// 
		this.itemCopyrightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.itemCopyrightLabel.AutoSize = false;
		this.itemCopyrightLabel.Font = new System.Drawing.Font("Segoe UI", 9F);
		this.itemCopyrightLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
		this.itemCopyrightLabel.Location = new System.Drawing.Point(19, 163);
		this.itemCopyrightLabel.Name = "itemCopyrightLabel";
		this.itemCopyrightLabel.Size = new System.Drawing.Size(433, 54);
		this.itemCopyrightLabel.Text = "Copyright LanteVex Inc. All Rights Reserved";
		// 
		// itemVersionLink
		// 
		this.itemVersionLink.KryptonContextMenu = this.kryptonContextMenu1;
		this.itemVersionLink.Location = new System.Drawing.Point(161, 129);
		this.itemVersionLink.Name = "itemVersionLink";
		this.itemVersionLink.Size = new System.Drawing.Size(113, 20);
		this.itemVersionLink.TabIndex = 14;
		this.itemVersionLink.Values.Text = "https://www.vendor.example";
		this.itemVersionLink.LinkClicked += new System.EventHandler(this.itemVersionLink_Click);
		// 
		// kryptonContextMenu1
		// 
		this.kryptonContextMenu1.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.kryptonContextMenuItems1});
		// 
		// kryptonContextMenuItems1
		// 
		this.kryptonContextMenuItems1.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
				this.kryptonContextMenuItem1,
				this.kryptonContextMenuItem2});
		// 
		// kryptonContextMenuItem1
		// 
		this.kryptonContextMenuItem1.Text = "Copy";
		this.kryptonContextMenuItem1.Click += new System.EventHandler(this.kryptonContextMenuItem_Click);
		// 
		// kryptonContextMenuItem2
		// 
		this.kryptonContextMenuItem2.Text = "Show License &Details";
		this.kryptonContextMenuItem2.Click += new System.EventHandler(this.kryptonContextMenuItem1_Click);
		// 
		// copyrightHyperlink
		// 
		this.copyrightHyperlink.KryptonContextMenu = this.kryptonContextMenu1;
		this.copyrightHyperlink.Location = new System.Drawing.Point(161, 108);
		this.copyrightHyperlink.Name = "copyrightHyperlink";
		this.copyrightHyperlink.Size = new System.Drawing.Size(184, 20);
		this.copyrightHyperlink.TabIndex = 13;
		this.copyrightHyperlink.Values.Text = "https://www.vendor.example";
		this.copyrightHyperlink.LinkClicked += new System.EventHandler(this.copyrightHyperlink_Click);
		// 
		// itemTrialLabel
		// 
		this.itemTrialLabel.Location = new System.Drawing.Point(16, 129);
		this.itemTrialLabel.Name = "itemTrialLabel";
		this.itemTrialLabel.Size = new System.Drawing.Size(90, 20);
		this.itemTrialLabel.TabIndex = 12;
		this.itemTrialLabel.Values.Text = "Version:";
		// 
		// itemVersionLabel
		// 
		this.itemVersionLabel.Location = new System.Drawing.Point(16, 108);
		this.itemVersionLabel.Name = "itemVersionLabel";
		this.itemVersionLabel.Size = new System.Drawing.Size(139, 20);
		this.itemVersionLabel.TabIndex = 11;
		this.itemVersionLabel.Values.Text = "LanteVex Website:";
		// 
		// itemTrialDetailsLabel
		// 
		this.itemTrialDetailsLabel.Location = new System.Drawing.Point(16, 75);
		this.itemTrialDetailsLabel.Name = "itemTrialDetailsLabel";
		this.itemTrialDetailsLabel.Size = new System.Drawing.Size(303, 20);
		this.itemTrialDetailsLabel.TabIndex = 10;
		this.itemTrialDetailsLabel.Values.Text = "Free version. Buy the Pro edition!";
		// 
		// itemCopyrightDetailsLabel
		// 
		this.itemCopyrightDetailsLabel.Location = new System.Drawing.Point(57, 47);
		this.itemCopyrightDetailsLabel.Name = "itemCopyrightDetailsLabel";
		this.itemCopyrightDetailsLabel.Size = new System.Drawing.Size(83, 21);
		this.itemCopyrightDetailsLabel.StateCommon.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.itemCopyrightDetailsLabel.TabIndex = 9;
		this.itemCopyrightDetailsLabel.Values.Text = "Copyright";
		// 
		// itemSplashImage
		// 
		this.itemSplashImage.BackColor = System.Drawing.Color.Transparent;
		this.itemSplashImage.Image = PropertyValues.Icon_96();
		this.itemSplashImage.InitialImage = null;
		this.itemSplashImage.Location = new System.Drawing.Point(19, 20);
		this.itemSplashImage.Name = "itemSplashImage";
		this.itemSplashImage.Size = new System.Drawing.Size(32, 32);
		this.itemSplashImage.TabIndex = 8;
		this.itemSplashImage.TabStop = false;
		// 
		// itemProductNameLabel
		// 
		this.itemProductNameLabel.Location = new System.Drawing.Point(53, 13);
		this.itemProductNameLabel.Name = "itemProductNameLabel";
		this.itemProductNameLabel.Size = new System.Drawing.Size(192, 42);
		this.itemProductNameLabel.StateCommon.ShortText.Font = new System.Drawing.Font("Segoe UI", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.itemProductNameLabel.TabIndex = 6;
		this.itemProductNameLabel.Values.Text = "Product Name";
		// 
		// kryptonBorderEdge1
		// 
		this.kryptonBorderEdge1.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.kryptonBorderEdge1.Location = new System.Drawing.Point(0, 312);
		this.kryptonBorderEdge1.Name = "kryptonBorderEdge1";
		this.kryptonBorderEdge1.Size = new System.Drawing.Size(470, 1);
		this.kryptonBorderEdge1.Text = "kryptonBorderEdge1";
		// 
		// kryptonPanel2
		// 
		this.kryptonPanel2.AutoSize = true;
		this.kryptonPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.kryptonPanel2.Controls.Add(this.flowLayoutPanel1);
		this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.kryptonPanel2.Location = new System.Drawing.Point(0, 313);
		this.kryptonPanel2.Margin = new System.Windows.Forms.Padding(0);
		this.kryptonPanel2.Name = "kryptonPanel2";
		this.kryptonPanel2.Size = new System.Drawing.Size(470, 36);
		this.kryptonPanel2.TabIndex = 2;
		// 
		// itemCloseButton
		// 
		this.itemCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
		this.itemCloseButton.AutoSize = true;
		this.itemCloseButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.itemCloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.itemCloseButton.Location = new System.Drawing.Point(396, 6);
		this.itemCloseButton.Name = "itemCloseButton";
		this.itemCloseButton.Size = new System.Drawing.Size(65, 24);
		this.itemCloseButton.StateCommon.Content.Padding = new System.Windows.Forms.Padding(20, -1, 20, -1);
		this.itemCloseButton.TabIndex = 6;
		this.itemCloseButton.Values.Text = "Close";
		this.itemCloseButton.Click += new System.EventHandler(this.CloseButton_Click);
		// 
		// tableLayoutPanel1
		// 
		this.tableLayoutPanel1.AutoSize = true;
		this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanel1.ColumnCount = 1;
		this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanel1.Controls.Add(this.kryptonPanel1, 0, 0);
		this.tableLayoutPanel1.Controls.Add(this.kryptonPanel2, 0, 1);
		this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
		this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		this.tableLayoutPanel1.RowCount = 2;
		this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanel1.Size = new System.Drawing.Size(470, 349);
		this.tableLayoutPanel1.TabIndex = 3;
		// 
		// flowLayoutPanel1
		// 
		this.flowLayoutPanel1.AutoSize = true;
		this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
		this.flowLayoutPanel1.Controls.Add(this.itemCloseButton);
		this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
		this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
		this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
		this.flowLayoutPanel1.Name = "flowLayoutPanel1";
		this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(3);
		this.flowLayoutPanel1.Size = new System.Drawing.Size(470, 36);
		this.flowLayoutPanel1.TabIndex = 7;
		// 
		// LicenseDialog
		// 
		this.AcceptButton = this.itemCloseButton;
		this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.AutoSize = true;
		this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
		this.CancelButton = this.itemCloseButton;
		this.ClientSize = new System.Drawing.Size(470, 352);
		this.Controls.Add(this.tableLayoutPanel1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.KeyPreview = true;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(486, 0);
		this.Name = "AboutDialog";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "About";
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LicenseDialog_FormClosed);
		((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
		this.kryptonPanel1.ResumeLayout(false);
		this.kryptonPanel1.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.itemStateGroup.Panel)).EndInit();
		this.itemStateGroup.Panel.ResumeLayout(false);
		this.itemStateGroup.Panel.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.itemStateGroup)).EndInit();
		this.itemStateGroup.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.itemSplashImage)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
		this.kryptonPanel2.ResumeLayout(false);
		this.kryptonPanel2.PerformLayout();
		this.tableLayoutPanel1.ResumeLayout(false);
		this.tableLayoutPanel1.PerformLayout();
		this.flowLayoutPanel1.ResumeLayout(false);
		this.flowLayoutPanel1.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
