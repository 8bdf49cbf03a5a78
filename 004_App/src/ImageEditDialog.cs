/*
 * A modal dialog for viewing or editing a named image with a path and a description. The caller
 * fills it through the Set methods, shows it, and reads back trimmed text, the current image and
 * whether a new file was imported. Importing goes from the picture click or its context-menu item,
 * through the file dialog, into the resize routine. That routine swaps the picture box image and
 * sets the change flag. Edit mode gates the import menu item, the picture click and the read-only
 * state of the name and description boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.App;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.App.Utilities;

internal sealed class ImageEditDialog : Form
{
  /// <summary>
  /// Copied into the text boxes and the menu item by SetEditable, and checked by the picture click
  /// handler.
  /// </summary>
  private bool _isEditable;
  /// <summary>
  /// Set only after a successful import and never cleared, so it stays true once any file has been
  /// loaded.
  /// </summary>
  private bool _isImageChanged;

  /// <summary>
  /// Owns the context menu, so disposing it in Dispose frees the menu.
  /// </summary>
  private IContainer components;
  private KryptonPanel _pnlContent;
  private ContextMenuStrip _contextMenu;
  private ToolStripMenuItem _importImage;
  private KryptonButton _btnCancel;
  private KryptonButton _btnOk;
  private KryptonGroup _grpContent;
  private OpenFileDialog _openFileDialog;
  private TableLayoutPanel _tableLayout;
  private KryptonGroup _grpImage;
  private PictureBox _pbShapeImage;
  private KryptonLabel _lblDescription;
  private KryptonLabel _lblImage;
  private KryptonLabel _lblPath;
  private KryptonLabel _lblName;
  private Panel _pnlName;
  private KryptonTextBox _txtName;
  private Panel _pnlPath;
  private KryptonTextBox _txtPath;
  private Panel _pnlDescription;
  private KryptonTextBox _txtDescription;
  private TableLayoutPanel _tableLayoutMain;
  private KryptonPanel _pnlButtons;
  private FlowLayoutPanel _flowButtons;

  /// <summary>
  /// Initializes a new instance of the <see cref="ImageEditDialog"/> class.
  /// </summary>
  public ImageEditDialog()
  {
    InitializeComponent();
    // Must follow InitializeComponent, because SetEditable touches controls created there.
    SetEditable(false);
  }

  public string GetName()
  {
    // Trimmed, so a name of only spaces comes back empty.
    return _txtName.Text.Trim();
  }

  public void SetName(string name)
  {
    _txtName.Text = name;
  }

  public Image GetImage()
  {
    // Returns the picture box's own image, not a copy.
    return _pbShapeImage.Image;
  }

  public void SetImage(Image value)
  {
    // Because the picture box gets a copy, the later dispose in ResizeImageToFitIcon never touches
    // the caller's bitmap.
    _pbShapeImage.Image = new Bitmap(value); // make a copy, we may need to dispose of bitmaps
  }

  public bool IsImageLoaded()
  {
    return _isImageChanged;
  }

  public string GetPath()
  {
    // Not trimmed, unlike the name and description.
    return _txtPath.Text;
  }

  public void SetPath(string path)
  {
    _txtPath.Text = path;
  }

  public string GetDescription()
  {
    return _txtDescription.Text.Trim();
  }

  public void SetDescription(string description)
  {
    _txtDescription.Text = description;
  }

  public bool IsEditable()
  {
    return _isEditable;
  }

  public void SetEditable(bool editable)
  {
    _isEditable = editable;
    // The path box is set read-only in InitializeComponent and is never changed here, so it stays
    // read-only in both modes.
    _txtName.ReadOnly = !_isEditable;
    _importImage.Visible = _isEditable;
    _txtDescription.ReadOnly = !_isEditable;
  }

  /// <summary>
  /// Fits the file into a 32x32 bitmap, keeping its aspect ratio, and centres it; smaller images
  /// keep their size. For 64x48, the width rule gives 32x24, which is drawn at (0, 4).
  /// </summary>
  private void ResizeImageToFitIcon(string filePath)
  {
    // Load the original image - this needs to be disposed of
    using (var originalImage = Image.FromFile(filePath))
    {
      // Create a new resized image
      var iconImage = new Bitmap(32, 32);
      using (var graphics = Graphics.FromImage(iconImage))
      {
        // Scale down the original image
        var maxCoordinates = new SizeF(originalImage.Width, originalImage.Height);

        // Shrink the image to fit in the icon size
        if (maxCoordinates.Width > iconImage.Width)
        {
          // The SizeF width makes this float division, so the ratio is not truncated to zero.
          maxCoordinates.Height = maxCoordinates.Height * (iconImage.Width / maxCoordinates.Width);
          maxCoordinates.Width = iconImage.Width;
        }
        // Checked after the width step, so the result fits both sides; for 20x80 it gives 8x32 at
        // (12, 0).
        if (maxCoordinates.Height > iconImage.Height)
        {
          maxCoordinates.Width = maxCoordinates.Width * (iconImage.Height / maxCoordinates.Height);
          maxCoordinates.Height = iconImage.Height;
        }

        var coordinates = new PointF((iconImage.Width - maxCoordinates.Width)/2, (iconImage.Height - maxCoordinates.Height)/2);

        // Apply best settings for DrawImage() to reduce aliasing.
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        graphics.CompositingQuality = CompositingQuality.HighQuality;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        graphics.DrawImage(originalImage, coordinates.X, coordinates.Y, maxCoordinates.Width, maxCoordinates.Height);
      }
      // Dispose of the previous image if needed
      if (_pbShapeImage.Image != null)
      {
        // The old image is released only after the new one is fully drawn, so a failed import
        // leaves the picture unchanged.
        _pbShapeImage.Image.Dispose();
      }
      // Save the new image to the picture box
      _pbShapeImage.Image = iconImage;
      _isImageChanged = true;
    }
  }

  private void ShowFileSelectDialog()
  {
    if (_openFileDialog.ShowDialog(this) == DialogResult.OK)
    {
      try
      {
        // Any load or draw failure, such as an unreadable file, is logged and reported here rather
        // than escaping the click handler.
        ResizeImageToFitIcon(_openFileDialog.FileName);
      }
      catch (Exception err)
      {
        Logger.Error("Unable to import shape image", err);
        Dialogs.ShowErrorMessage(Strings.ImageImportFailed);
      }
    }
  }

  private void _getImageFromFile_Click(object sender, EventArgs e)
  {
    ShowFileSelectDialog();
  }

  private void _btnOk_Click(object sender, EventArgs e)
  {
    // Setting DialogResult closes the modal dialog; Cancel closes through its designer-set
    // DialogResult.
    DialogResult = DialogResult.OK;
  }

  private void _shapeImage_Click(object sender, EventArgs e)
  {
    if (IsEditable())
      ShowFileSelectDialog();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    components = new Container();
    _pnlContent = new KryptonPanel();
    _contextMenu = new ContextMenuStrip(components);
    _importImage = new ToolStripMenuItem();
    _btnCancel = new KryptonButton();
    _btnOk = new KryptonButton();
    _grpContent = new KryptonGroup();
    _tableLayout = new TableLayoutPanel();
    _lblName = new KryptonLabel();
    _grpImage = new KryptonGroup();
    _pbShapeImage = new PictureBox();
    _lblImage = new KryptonLabel();
    _lblPath = new KryptonLabel();
    _lblDescription = new KryptonLabel();
    _pnlName = new Panel();
    _txtName = new KryptonTextBox();
    _pnlPath = new Panel();
    _txtPath = new KryptonTextBox();
    _pnlDescription = new Panel();
    _txtDescription = new KryptonTextBox();
    _openFileDialog = new OpenFileDialog();
    _tableLayoutMain = new TableLayoutPanel();
    _pnlButtons = new KryptonPanel();
    _flowButtons = new FlowLayoutPanel();
    ((ISupportInitialize)_pnlContent).BeginInit();
    _pnlContent.SuspendLayout();
    _contextMenu.SuspendLayout();
    ((ISupportInitialize)_grpContent).BeginInit();
    ((ISupportInitialize)_grpContent.Panel).BeginInit();
    _grpContent.Panel.SuspendLayout();
    _grpContent.SuspendLayout();
    _tableLayout.SuspendLayout();
    ((ISupportInitialize)_grpImage).BeginInit();
    ((ISupportInitialize)_grpImage.Panel).BeginInit();
    _grpImage.Panel.SuspendLayout();
    _grpImage.SuspendLayout();
    ((ISupportInitialize)_pbShapeImage).BeginInit();
    _pnlName.SuspendLayout();
    _pnlPath.SuspendLayout();
    _pnlDescription.SuspendLayout();
    _tableLayoutMain.SuspendLayout();
    ((ISupportInitialize)_pnlButtons).BeginInit();
    _pnlButtons.SuspendLayout();
    _flowButtons.SuspendLayout();
    SuspendLayout();

    _pnlContent.AutoSize = true;
    _pnlContent.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    _pnlContent.Controls.Add(_grpContent);
    _pnlContent.Dock = DockStyle.Fill;
    _pnlContent.Location = new Point(0, 0);
    _pnlContent.Margin = new Padding(0);
    _pnlContent.Name = StringTable.sc(-715885735);
    _pnlContent.Padding = new Padding(12, 12, 12, 0);
    _pnlContent.Size = new Size(449, 160);
    _pnlContent.TabIndex = 0;

    _contextMenu.Font = new Font(StringTable.sc(-715915253), 9f);
    _contextMenu.Items.AddRange(new ToolStripItem[] { _importImage });
    _contextMenu.Name = StringTable.sc(-715887226);
    _contextMenu.Size = new Size(142, 26);

    _importImage.Name = StringTable.sc(-715887212);
    _importImage.Size = new Size(141, 22);
    _importImage.Text = StringTable.sc(-715887176);
    _importImage.Click += _getImageFromFile_Click;

    _btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    _btnCancel.AutoSize = true;
    _btnCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    _btnCancel.DialogResult = DialogResult.Cancel;
    _btnCancel.Location = new Point(368, 0);
    _btnCancel.Margin = new Padding(3, 0, 0, 0);
    _btnCancel.Name = StringTable.sc(-715915088);
    _btnCancel.Size = new Size(57, 24);
    _btnCancel.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
    _btnCancel.TabIndex = 8;
    _btnCancel.Values.Text = StringTable.sc(-715915072);

    _btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    _btnOk.AutoSize = true;
    _btnOk.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    _btnOk.Location = new Point(325, 0);
    _btnOk.Margin = new Padding(0, 0, 3, 0);
    _btnOk.Name = StringTable.sc(-715915041);
    _btnOk.Size = new Size(37, 24);
    _btnOk.StateCommon.Content.Padding = new Padding(6, -1, 6, -1);
    _btnOk.TabIndex = 7;
    _btnOk.Values.Text = StringTable.sc(-715915029);
    _btnOk.Click += _btnOk_Click;

    _grpContent.Dock = DockStyle.Top;
    _grpContent.Location = new Point(12, 12);
    _grpContent.Name = StringTable.sc(-715888297);
    _grpContent.Panel.Controls.Add(_tableLayout);
    _grpContent.Size = new Size(425, 148);
    _grpContent.TabIndex = 0;

    _tableLayout.BackColor = Color.White;
    _tableLayout.ColumnCount = 2;
    _tableLayout.ColumnStyles.Add(new ColumnStyle());
    _tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
    _tableLayout.Controls.Add(_lblName, 0, 0);
    _tableLayout.Controls.Add(_grpImage, 1, 1);
    _tableLayout.Controls.Add(_lblImage, 0, 1);
    _tableLayout.Controls.Add(_lblPath, 0, 2);
    _tableLayout.Controls.Add(_lblDescription, 0, 3);
    _tableLayout.Controls.Add(_pnlName, 1, 0);
    _tableLayout.Controls.Add(_pnlPath, 1, 2);
    _tableLayout.Controls.Add(_pnlDescription, 1, 3);
    _tableLayout.Dock = DockStyle.Fill;
    _tableLayout.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
    _tableLayout.Location = new Point(0, 0);
    _tableLayout.Name = StringTable.sc(-715915109);
    _tableLayout.RowCount = 4;
    _tableLayout.RowStyles.Add(new RowStyle());
    _tableLayout.RowStyles.Add(new RowStyle());
    _tableLayout.RowStyles.Add(new RowStyle());
    _tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
    _tableLayout.Size = new Size(423, 146);
    _tableLayout.TabIndex = 0;

    _lblName.Location = new Point(6, 6);
    _lblName.Margin = new Padding(6, 6, 6, 3);
    _lblName.Name = StringTable.sc(-715887985);
    _lblName.Size = new Size(46, 20);
    _lblName.TabIndex = 8;
    _lblName.Values.Text = StringTable.sc(-715885046);

    _grpImage.Location = new Point(81, 32);
    _grpImage.Margin = new Padding(6, 3, 6, 3);
    _grpImage.Name = StringTable.sc(-715887158);
    _grpImage.Panel.Controls.Add(_pbShapeImage);
    _grpImage.Size = new Size(34, 34);
    _grpImage.TabIndex = 2;

    _pbShapeImage.BackColor = Color.Transparent;
    _pbShapeImage.ContextMenuStrip = _contextMenu;
    _pbShapeImage.Location = new Point(0, 0);
    _pbShapeImage.Name = StringTable.sc(-715885795);
    _pbShapeImage.Size = new Size(32, 32);
    _pbShapeImage.SizeMode = PictureBoxSizeMode.Zoom;
    _pbShapeImage.TabIndex = 0;
    _pbShapeImage.TabStop = false;
    _pbShapeImage.Click += _shapeImage_Click;

    _lblImage.Location = new Point(6, 32);
    _lblImage.Margin = new Padding(6, 3, 6, 3);
    _lblImage.Name = StringTable.sc(-715887144);
    _lblImage.Size = new Size(36, 20);
    _lblImage.TabIndex = 1;
    _lblImage.Values.Text = StringTable.sc(-715887146);

    _lblPath.Location = new Point(6, 72);
    _lblPath.Margin = new Padding(6, 3, 6, 3);
    _lblPath.Name = StringTable.sc(-715887134);
    _lblPath.Size = new Size(63, 20);
    _lblPath.TabIndex = 3;
    _lblPath.Values.Text = StringTable.sc(-715887116);

    _lblDescription.Location = new Point(6, 98);
    _lblDescription.Margin = new Padding(6, 3, 6, 6);
    _lblDescription.Name = StringTable.sc(-715887356);
    _lblDescription.Size = new Size(38, 20);
    _lblDescription.TabIndex = 5;
    _lblDescription.Values.Text = StringTable.sc(-715887342);

    _pnlName.AutoSize = true;
    _pnlName.Controls.Add(_txtName);
    _pnlName.Dock = DockStyle.Top;
    _pnlName.Location = new Point(81, 6);
    _pnlName.Margin = new Padding(6, 6, 6, 3);
    _pnlName.Name = StringTable.sc(-715888102);
    _pnlName.Size = new Size(336, 20);
    _pnlName.TabIndex = 0;

    _txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    _txtName.Location = new Point(0, 0);
    _txtName.Margin = new Padding(0);
    _txtName.Name = StringTable.sc(-715888088);
    _txtName.Size = new Size(336, 20);
    _txtName.TabIndex = 0;

    _pnlPath.AutoSize = true;
    _pnlPath.Controls.Add(_txtPath);
    _pnlPath.Dock = DockStyle.Top;
    _pnlPath.Location = new Point(81, 72);
    _pnlPath.Margin = new Padding(6, 3, 6, 3);
    _pnlPath.Name = StringTable.sc(-715887314);
    _pnlPath.Size = new Size(336, 20);
    _pnlPath.TabIndex = 17;

    _txtPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    _txtPath.Location = new Point(0, 0);
    _txtPath.Margin = new Padding(0);
    _txtPath.Name = StringTable.sc(-715887312);
    _txtPath.ReadOnly = true;
    _txtPath.Size = new Size(336, 20);
    _txtPath.StateCommon.Border.Draw = InheritBool.False;
    _txtPath.StateCommon.Border.DrawBorders = PaletteDrawBorders.All;
    _txtPath.TabIndex = 4;
    _txtPath.TabStop = false;

    _pnlDescription.Controls.Add(_txtDescription);
    _pnlDescription.Dock = DockStyle.Fill;
    _pnlDescription.Location = new Point(81, 98);
    _pnlDescription.Margin = new Padding(6, 3, 6, 6);
    _pnlDescription.Name = StringTable.sc(-715887294);
    _pnlDescription.Size = new Size(336, 42);
    _pnlDescription.TabIndex = 6;

    _txtDescription.Dock = DockStyle.Fill;
    _txtDescription.Location = new Point(0, 0);
    _txtDescription.Margin = new Padding(0);
    _txtDescription.Multiline = true;
    _txtDescription.Name = StringTable.sc(-715887280);
    _txtDescription.ScrollBars = ScrollBars.Vertical;
    _txtDescription.Size = new Size(336, 42);
    _txtDescription.TabIndex = 6;

    _openFileDialog.Filter = StringTable.sc(-715887250);
    _openFileDialog.SupportMultiDottedExtensions = true;

    _tableLayoutMain.AutoSize = true;
    _tableLayoutMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    _tableLayoutMain.ColumnCount = 1;
    _tableLayoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
    _tableLayoutMain.Controls.Add(_pnlContent, 0, 0);
    _tableLayoutMain.Controls.Add(_pnlButtons, 0, 1);
    _tableLayoutMain.Dock = DockStyle.Top;
    _tableLayoutMain.Location = new Point(0, 0);
    _tableLayoutMain.Name = StringTable.sc(-715886889);
    _tableLayoutMain.RowCount = 2;
    _tableLayoutMain.RowStyles.Add(new RowStyle());
    _tableLayoutMain.RowStyles.Add(new RowStyle());
    _tableLayoutMain.Size = new Size(449, 205);
    _tableLayoutMain.TabIndex = 9;

    _pnlButtons.AutoSize = true;
    _pnlButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    _pnlButtons.Controls.Add(_flowButtons);
    _pnlButtons.Dock = DockStyle.Fill;
    _pnlButtons.Location = new Point(0, 160);
    _pnlButtons.Margin = new Padding(0);
    _pnlButtons.Name = StringTable.sc(-715915104);
    _pnlButtons.Padding = new Padding(12, 9, 12, 12);
    _pnlButtons.Size = new Size(449, 45);
    _pnlButtons.TabIndex = 1;

    _flowButtons.AutoSize = true;
    _flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    _flowButtons.BackColor = Color.Transparent;
    _flowButtons.Controls.Add(_btnCancel);
    _flowButtons.Controls.Add(_btnOk);
    _flowButtons.Dock = DockStyle.Top;
    _flowButtons.FlowDirection = FlowDirection.RightToLeft;
    _flowButtons.Location = new Point(12, 9);
    _flowButtons.Name = StringTable.sc(-715885737);
    _flowButtons.Size = new Size(425, 24);
    _flowButtons.TabIndex = 0;

    AcceptButton = _btnOk;
    AutoScaleDimensions = new SizeF(6f, 13f);
    AutoScaleMode = AutoScaleMode.Font;
    AutoSize = true;
    AutoSizeMode = AutoSizeMode.GrowAndShrink;
    CancelButton = _btnCancel;
    ClientSize = new Size(449, 209);
    Controls.Add(_tableLayoutMain);
    MaximizeBox = false;
    MinimizeBox = false;
    MinimumSize = new Size(465, 0);
    Name = StringTable.sc(-715886849);
    ShowIcon = false;
    ShowInTaskbar = false;
    SizeGripStyle = SizeGripStyle.Hide;
    StartPosition = FormStartPosition.CenterScreen;
    Text = StringTable.sc(-715887077);

    ((ISupportInitialize)_pnlContent).EndInit();
    _pnlContent.ResumeLayout(false);
    _contextMenu.ResumeLayout(false);
    ((ISupportInitialize)_grpContent.Panel).EndInit();
    _grpContent.Panel.ResumeLayout(false);
    ((ISupportInitialize)_grpContent).EndInit();
    _grpContent.ResumeLayout(false);
    _tableLayout.ResumeLayout(false);
    _tableLayout.PerformLayout();
    ((ISupportInitialize)_grpImage.Panel).EndInit();
    _grpImage.Panel.ResumeLayout(false);
    ((ISupportInitialize)_grpImage).EndInit();
    _grpImage.ResumeLayout(false);
    ((ISupportInitialize)_pbShapeImage).EndInit();
    _pnlName.ResumeLayout(false);
    _pnlName.PerformLayout();
    _pnlPath.ResumeLayout(false);
    _pnlPath.PerformLayout();
    _pnlDescription.ResumeLayout(false);
    _pnlDescription.PerformLayout();
    _tableLayoutMain.ResumeLayout(false);
    _tableLayoutMain.PerformLayout();
    ((ISupportInitialize)_pnlButtons).EndInit();
    _pnlButtons.ResumeLayout(false);
    _pnlButtons.PerformLayout();
    _flowButtons.ResumeLayout(false);
    _flowButtons.PerformLayout();
    ResumeLayout(false);
    PerformLayout();
  }
}
