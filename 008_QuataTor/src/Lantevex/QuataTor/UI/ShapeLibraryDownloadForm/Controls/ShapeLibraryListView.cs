using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.UI.Common.Utilities;

namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls
{
	/// <summary>
	/// The download form's list of catalogue libraries and their categories, with a status bar
	/// below it. The focused category row is the selection.
	/// </summary>
	internal sealed class ShapeLibraryListView : UserControl
	{
		private readonly MainWorkspace workspace = new MainWorkspace();
		private readonly ShapeLibraryListPanel panel;
		private readonly StatusStrip statusBar = new StatusStrip();
		private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
		private bool showBorder;

		public ShapeLibraryListView()
		{
			panel = new ShapeLibraryListPanel(this, workspace.GetHost());
			panel.Dock = DockStyle.Fill;
			panel.AutoScroll = true;
			panel.AddItemFocusChanged((sender, e) =>
			{
				if (SelectionChanged != null)
				{
					SelectionChanged(this, new ItemEventArgs<ICategory>(SelectedCategory));
				}
			});
			workspace.RepaintRequested += (sender, e) => panel.Invalidate();

			statusLabel.Spring = true;
			statusLabel.TextAlign = ContentAlignment.MiddleLeft;
			statusBar.SizingGrip = false;
			statusBar.Items.Add(statusLabel);
			statusBar.Visible = false;

			Controls.Add(panel);
			Controls.Add(statusBar);
		}

		public event EventHandler<ItemEventArgs<ICategory>> SelectionChanged;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IShapeLibraryCollection Model
		{
			get { return panel.GetLibraries(); }
			set { panel.SetLibraries(value); }
		}

		public string Filter
		{
			get { return panel.GetFilter(); }
			set { panel.SetFilter(value); }
		}

		/// <summary>
		/// A locked list ignores keyboard and mouse input.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Locked
		{
			get { return panel.IsInputSuppressed(); }
			set { panel.SetInputSuppressed(value); }
		}

		public bool ShowBorder
		{
			get { return showBorder; }
			set
			{
				showBorder = value;
				Padding = value ? new Padding(1) : Padding.Empty;
				Invalidate();
			}
		}

		[Browsable(false)]
		public ICategory SelectedCategory
		{
			get
			{
				var row = panel.GetLastActiveChild() as CategoryPanel;
				return row != null ? row.GetCategory() : null;
			}
		}

		/// <summary>
		/// Shows the text (the details as its tool tip), in the warning colour for an error; an empty
		/// text hides the bar.
		/// </summary>
		public void SetStatusBarText(string text, string details, bool isError)
		{
			statusLabel.Text = text;
			statusLabel.ToolTipText = details;
			statusLabel.ForeColor = isError ? ThemeColors.WarningColor : SystemColors.ControlText;
			statusBar.Visible = !string.IsNullOrEmpty(text);
		}

		/// <summary>
		/// Selects the first category that the filter leaves visible; false when there is none.
		/// </summary>
		public bool SelectFirstVisibleCategory()
		{
			return panel.SelectFirstVisibleCategory();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			panel.Focus();
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			workspace.SetScaleFactor(workspace.GetScaleFactor() * factor.Height);
			base.ScaleControl(factor, specified);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (showBorder)
			{
				workspace.GetHost().GetPrimarySource().PaintBorder(this, ClientRectangle, e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				workspace.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
