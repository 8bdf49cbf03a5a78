/*
 * Shows a borderless popup of option controls beside a shape on screen without ever taking
 * activation. A global mouse hook and a 100 ms timer keep it in step: on each tick, on showing and
 * on each mouse-up it raises ShapeSelectionRequested to learn the active shape's id and screen
 * bounds, drops opacity to 0 when the id changes, and moves to the first spot CalculateLocation
 * finds that fits. Mouse moves fade it to 1 while the cursor is over it or it holds focus, and to
 * 0.7 otherwise. A press while the cursor isn't over it fades it out. The Add* methods append one
 * row each to the single-column layout and keep an adapter in an internal list, which
 * ClearControls and Dispose release.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Lantevex.QuataTor.SmartExtension.Interface;
using Lantevex.QuataTor.SmartExtension.Interface.Controls;
using Lantevex.QuataTor.UI.Common.Utilities.MouseHook;

namespace Lantevex.QuataTor.UI.SmartExtension.SmartOptions
{
	/// <summary>
	/// Filled in by ShapeSelectionRequested handlers and read back by the form; with no handler, or
	/// one that sets nothing, ShapeId stays 0 and ShapeBounds stays empty, so the form is not
	/// moved.
	/// </summary>
	public class ShapeSelectionRequestedEventArgs : EventArgs
	{
		public Int32 ShapeId { get; set; }
		public Rectangle ShapeBounds { get; set; }
	}

	/// <summary>
	/// Besides the event and Proxy, it is driven through the internal Add* methods and
	/// ClearControls.
	/// </summary>
	public class SmartOptionsForm : Form
	{
		/// <summary>
		/// True when the form was visible with opacity above 0 and the cursor inside its bounds at
		/// the last UpdateMouseStatus call; it tracks the pointer, not keyboard focus.
		/// </summary>
		private Boolean m_hasFocus;
		private GlobalMouseHook m_mouseHook;
		private FormFader m_fadeHandler;
		private Timer m_refreshTimer;
		/// <summary>
		/// Starts at 0, so a first request that returns a non-zero id counts as a shape change and
		/// resets opacity.
		/// </summary>
		private Int32 m_activeShapeId;
		private SmartOptionsFormAdapter m_proxyObject;
		private System.ComponentModel.IContainer components;
		private ComponentFactory.Krypton.Toolkit.KryptonBorderEdge borderLeft;
		private ComponentFactory.Krypton.Toolkit.KryptonBorderEdge borderTop;
		private ComponentFactory.Krypton.Toolkit.KryptonBorderEdge borderRight;
		private ComponentFactory.Krypton.Toolkit.KryptonBorderEdge borderBottom;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
		private ButtonTablePanel m_layout;
		private System.Windows.Forms.Label m_placeholder;
		/// <summary>
		/// Adapters returned by the Add* methods in creation order; they are disposed from the
		/// front by ClearControls and Dispose.
		/// </summary>
		private List<ControlBase> m_internalControlCollection = new List<ControlBase>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SmartOptionsForm"/> class.
		/// </summary>
		public SmartOptionsForm()
		{
			this.InitializeComponent();

			// The hook reports mouse events anywhere on screen; OnVisibleChanged enables it only
			// while the form is visible.
			this.m_mouseHook = new GlobalMouseHook();
			this.m_mouseHook.MouseMove += this.OnMouseMove;
			this.m_mouseHook.MouseDown += this.OnMouseDown;
			this.m_mouseHook.MouseUp += this.OnMouseUp;

			this.m_fadeHandler = new FormFader(this);

			this.m_refreshTimer = new Timer();
			this.m_refreshTimer.Tick += this.RefreshTimer_Tick;
			// The timer is enabled only while the form is visible; each tick asks again which
			// shape is active and repositions.
			this.m_refreshTimer.Interval = 100;

			// Created last, once layout, hook, fader and timer exist; handed out through Proxy.
			this.m_proxyObject = new SmartOptionsFormAdapter(this);
		}

		/// <summary>
		/// Occurs when the associated tool needs to figure out which shape the control belongs to.
		/// </summary>
		public event EventHandler<ShapeSelectionRequestedEventArgs> ShapeSelectionRequested;

		/// <summary>
		/// Gets the proxy object.
		/// </summary>
		public ISmartOptionsForm Proxy { get { return this.m_proxyObject; } }

		/// <summary>
		/// When overridden in a derived class, a <see cref="T:System.Windows.Forms.CreateParams"/> that contains the required creation parameters when the handle to the control is created.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams result = base.CreateParams;
				// Assigning rather than OR-ing replaces every default style bit, leaving only the
				// popup style.
				result.Style = unchecked((int)0x80000000); //WS_POPUP
				// Creating the window at Location keeps it where CalculateLocation last placed the
				// form if the handle is created again.
				result.X = this.Location.X;
				result.Y = this.Location.Y;
				return result;
			}
		}

		/// <summary>
		/// Showing the form leaves the active window unchanged; WndProc does the same for mouse
		/// clicks.
		/// </summary>
		protected override bool ShowWithoutActivation { get { return true; } }

		private static Boolean IsAnyMouseButtonPressed()
		{
			// Reads live button state, so it is also true during a drag that started elsewhere.
			return Control.MouseButtons != MouseButtons.None;
		}

		/// <summary>
		/// Everything in the layout is removed and disposed, the design-time placeholder label
		/// included, then the adapters are disposed. Layout stays suspended so each removal doesn't
		/// relayout, and ResumeLayout(true) applies the result once.
		/// </summary>
		public void ClearControls()
		{
			this.m_layout.SuspendLayout();
			try
			{
				while (this.m_layout.Controls.Count > 0)
				{
					// Taking the last control each pass avoids shifting the indexes of the ones
					// still to remove.
					Control control = this.m_layout.Controls[this.m_layout.Controls.Count - 1];
					this.m_layout.Controls.Remove(control);
					DisposeControl(control);
				}

				// Resetting to zero rows and no styles lets later Add* calls, each adding one
				// AutoSize row style, start from an empty grid.
				this.m_layout.RowCount = 0;
				this.m_layout.RowStyles.Clear();
			}
			finally
			{
				this.m_layout.ResumeLayout(true);
			}

			while (this.m_internalControlCollection.Count > 0)
			{
				ControlBase prop = this.m_internalControlCollection[0];
				prop.Dispose();
				this.m_internalControlCollection.RemoveAt(0);
			}
		}

		/// <summary>
		/// The label is capped at the layout's inner width so it can't make the form wider; the
		/// m_layout Resize handler recomputes this cap for direct label children.
		/// </summary>
		internal ILabel AddLabel(String text)
		{
			KryptonLabel result = new KryptonLabel();
			result.StateCommon.Padding = new Padding(0);
			result.AutoSize = true;
			result.Dock = DockStyle.Top;
			result.Values.Text = text;
			// Uses m_layout's width at this moment; a later resize updates it.
			this.ControlMaxWidth(result);
			this.m_layout.Controls.Add(result);
			this.m_layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			LabelAdapter prop = new LabelAdapter(result);
			this.m_internalControlCollection.Add(prop);
			return prop;
		}

		/// <summary>
		/// Builds a nested two-column auto-size panel, label left and text box right, with the text
		/// box at least 100 by 20. The returned LabeledTextBox wraps the whole panel, not just the
		/// text box.
		/// </summary>
		internal ITextBox AddTextBox(String label, String text)
		{
			ButtonTablePanel layout = new ButtonTablePanel();
			layout.SuspendLayout();
			layout.AutoSize = true;
			layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			layout.ColumnCount = 2;
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.Dock = DockStyle.Top;
			layout.Margin = new Padding(0);
			layout.RowCount = 1;
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			KryptonLabel control = new KryptonLabel();
			control.Values.Text = label;
			control.StateCommon.Padding = new Padding(0, -1, 0, -1);
			layout.Controls.Add(control, 0, 0);

			KryptonTextBox txtBox = new KryptonTextBox();
			txtBox.Text = text;
			txtBox.Dock = DockStyle.Top;
			txtBox.Size = new Size(100, 20);
			txtBox.MinimumSize = txtBox.Size;
			layout.Controls.Add(txtBox, 1, 0);
			// false skips an immediate layout; the nested panel is laid out along with m_layout.
			layout.ResumeLayout(false);
			this.m_layout.Controls.Add(layout);
			this.m_layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			LabeledTextBox prop = new LabeledTextBox(layout);
			this.m_internalControlCollection.Add(prop);
			return prop;
		}

		/// <summary>
		/// Multiline box with no wrapping and both scrollbars; the minimum size pins it to 100 wide
		/// and the given height. The KeyDown handler makes Ctrl+A select all text and marks the key
		/// handled.
		/// </summary>
		internal ITextArea AddTextArea( String text, Int32 height) 
		{
			KryptonTextBox txtBox = new KryptonTextBox();
			txtBox.Multiline = true;
			txtBox.ScrollBars = ScrollBars.Both;
			txtBox.WordWrap = false;
			txtBox.Text = text;
			txtBox.Dock = DockStyle.Top;
			txtBox.Size = new Size(100, height);
			txtBox.MinimumSize = txtBox.Size;
			txtBox.KeyDown += delegate (object sender, KeyEventArgs args)
			{
				if (args.Control && args.KeyCode == Keys.A)
				{
					var textBox = sender as KryptonTextBox;
					if (textBox != null)
					{
						textBox.SelectAll();
						args.Handled = true;
					}
				}
			};
			this.m_layout.Controls.Add(txtBox);
			this.m_layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			DebouncedTextArea prop = new DebouncedTextArea(txtBox);
			this.m_internalControlCollection.Add(prop);
			return prop;
		}

		/// <summary>
		/// Same two-column panel as AddTextBox, but the label starts empty and the combo uses
		/// DropDownList style, so only listed items can be chosen, not typed text.
		/// </summary>
		internal IDropDownList AddDropDownList()
		{
			ButtonTablePanel layout = new ButtonTablePanel();
			layout.SuspendLayout();
			layout.AutoSize = true;
			layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			layout.ColumnCount = 2;
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.Dock = DockStyle.Top;
			layout.Margin = new Padding(0);
			layout.RowCount = 1;
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			KryptonLabel control = new KryptonLabel();
			control.Values.Text = String.Empty;
			control.StateCommon.Padding = new Padding(0, -1, 0, -1);
			layout.Controls.Add(control, 0, 0);

			KryptonComboBox dropDown = new KryptonComboBox();
			dropDown.Dock = DockStyle.Top;
			dropDown.Size = new Size(100, 21);
			dropDown.MinimumSize = dropDown.Size;
			dropDown.DropDownStyle = ComboBoxStyle.DropDownList;
			layout.Controls.Add(dropDown, 1, 0);
			layout.ResumeLayout(false);
			this.m_layout.Controls.Add(layout);
			this.m_layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			LabeledDropDownList prop = new LabeledDropDownList(layout);
			this.m_internalControlCollection.Add(prop);
			return prop;
		}

		/// <summary>
		/// A check box is added straight into the layout as its own AutoSize row, with no nested
		/// panel.
		/// </summary>
		internal ICheckBox AddCheckBox(String text)
		{
			KryptonCheckBox control = new KryptonCheckBox();
			control.Text = text;
			control.Dock = DockStyle.Top;
			this.m_layout.Controls.Add(control);
			this.m_layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			CheckBoxAdapter prop = new CheckBoxAdapter(control);
			this.m_internalControlCollection.Add(prop);
			return prop;
		}

		/// <summary>
		/// Adds only an empty one-column auto-size panel; no buttons are created here, the panel
		/// goes to RadioButtonGroupWrapper.
		/// </summary>
		internal IRadioButtonGroup AddRadioButtonGroup() 
		{
			ButtonTablePanel layout = new ButtonTablePanel();
			layout.SuspendLayout();
			layout.ColumnCount = 1;
			layout.RowStyles.Clear();
			layout.AutoSizeMode=AutoSizeMode.GrowAndShrink;
			layout.AutoSize = true;
			layout.Dock = DockStyle.Top;
			layout.ResumeLayout(false);
			
			this.m_layout.Controls.Add(layout);
			this.m_layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			RadioButtonGroupWrapper prop = new RadioButtonGroupWrapper(layout);
			this.m_internalControlCollection.Add(prop);
			return prop;
		}	

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// This message is answered without calling base, so clicks never activate the form;
			// every other message goes to base.
			if (m.Msg == 0x21) //WM_MOUSEACTIVATE
			{
				m.Result = (IntPtr)3; //MA_NOACTIVATE
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// Null check because Dispose clears the field.
			if (this.m_mouseHook != null)
			{
				this.m_mouseHook.Enabled = false;
			}

			base.OnClosed(e);
		}

		/// <summary>
		/// On show: lay out, reposition, refresh hover state, stop any running fade, start from
		/// opacity 0 and fade in. Hook and timer follow Visible, so both stop when hidden.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (this.m_mouseHook != null)
			{
				this.m_mouseHook.Enabled = Visible;
			}

			if (this.Visible)
			{
				this.m_layout.PerformLayout();
				this.UpdateShapeSelection();
				this.UpdateMouseStatus();
				this.m_fadeHandler.Stop();
				//Initialize
				this.Opacity = 0d;

				Application.DoEvents(); //Allow the form to layout.  Size will be messed up until this happens.

				//If the cursor is already in this form but setting visible caused this form to be on top of the main form
				//then the main form wont get the mouse enter event so just fade in.
				if (!IsAnyMouseButtonPressed())
				{
					// Starting from 0, a hovered form fades to 1 over 400 ms; otherwise to 0.7
					// over 0.7 × 400 = 280 ms.
					this.FadeForm((m_hasFocus || this.ContainsFocus) ? 1d : 0.7, 0);
				}
			}

			if (this.m_refreshTimer != null)
			{
				this.m_refreshTimer.Enabled = this.Visible;
			}

			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// Raises the <see cref="ShapeSelectionRequested"/> event.
		/// </summary>
		protected ShapeSelectionRequestedEventArgs OnShapeSelectionRequested()
		{
			// A fresh args object is returned even with no subscribers, so callers always get
			// something to read.
			ShapeSelectionRequestedEventArgs e = new ShapeSelectionRequestedEventArgs();
			if (this.ShapeSelectionRequested != null)
			{
				this.ShapeSelectionRequested(this, e);
			}

			return e;
		}

		/// <summary>
		/// For Panel-derived controls, children are taken from the end and removed before disposal,
		/// recursing so the deepest controls go first.
		/// </summary>
		private static void DisposeControl(Control control)
		{
			if (control is Panel)
			{
				while (control.Controls.Count > 0)
				{
					System.Windows.Forms.Control item = control.Controls[control.Controls.Count - 1];
					if (!control.Controls.IsReadOnly)
					{
						control.Controls.Remove(item);
					}

					DisposeControl(item);
				}
			}

			control.Dispose();
		}

		/// <summary>
		/// Screen.FromPoint gives the screen nearest to the point, so a point on no screen fails
		/// the working-area test, as does one under the taskbar.
		/// </summary>
		private static Boolean IsPointOnScreen(Point point)
		{
			return Screen.FromPoint(point).WorkingArea.Contains(point);
		}

		/// <summary>
		/// Tests all four corners, using Right - 1 and Bottom - 1 because Right and Bottom lie just
		/// outside. For (100,50) sized 200×80 it checks (299,129), (100,50), (100,129) and
		/// (299,50).
		/// </summary>
		private static Boolean IsRectangleOnScreen(Rectangle rect)
		{
			if (!IsPointOnScreen(new Point(rect.Right - 1, rect.Bottom - 1)))
			{
				return false;
			}

			if (!IsPointOnScreen(rect.Location))
			{
				return false;
			}

			if (!IsPointOnScreen(new Point(rect.Left, rect.Bottom - 1)))
			{
				return false;
			}

			if (!IsPointOnScreen(new Point(rect.Right - 1, rect.Top)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true only when the hover state flips, so callers can fade on enter and leave
		/// rather than on every move.
		/// </summary>
		private Boolean UpdateMouseStatus()
		{
			Boolean hasFocus = (this.Visible && this.Opacity > 0) && this.Bounds.Contains(Cursor.Position);
			if (hasFocus != m_hasFocus)
			{
				m_hasFocus = hasFocus;
				return true;
			}

			return false;
		}

		/// <summary>
		/// On a new id opacity drops to 0 at once, and a running fade is stopped only while a
		/// button is held. The form moves only if bounds are non-empty and some placement fits;
		/// otherwise it stays where it was.
		/// </summary>
		private void UpdateShapeSelection()
		{
			ShapeSelectionRequestedEventArgs args = this.OnShapeSelectionRequested();
			if (args.ShapeId != m_activeShapeId)
			{
				if (IsAnyMouseButtonPressed())
				{
					this.m_fadeHandler.Stop();
				}

				this.Opacity = 0;
			}

			m_activeShapeId = args.ShapeId;

			if (!args.ShapeBounds.IsEmpty)
			{
				Point? point = CalculateLocation(args.ShapeBounds);
				if (point.HasValue)
				{
					this.Location = point.Value;
				}
			}
		}

		/// <summary>
		/// Tries in order: 10 px right of the shape, top-aligned; right, pinned to the working
		/// area's bottom then top; 10 px above, left-aligned; above, pinned right then left; left;
		/// left, pinned; below; below, pinned. Returns null if none fits. For a shape at (500,300)
		/// sized 200×100, the first try is (710,300).
		/// </summary>
		private Point? CalculateLocation( Rectangle screenShapeBounds) 
		{
			Rectangle cliprect = new Rectangle(0, 0, Width, Height);
			// Try to the right
			cliprect.X = screenShapeBounds.Right + 10;
			cliprect.Y = screenShapeBounds.Top;
			if (IsRectangleOnScreen(cliprect))
			{
				return cliprect.Location;
			}

			//If the form fits the left (height of the working area) of the right edge then check that.
			//In the case of the form being taller than the screen:
			//Try to the right bottom
			Rectangle rightCheck = new Rectangle(cliprect.Right, screenShapeBounds.Top, 1, screenShapeBounds.Height);
			Rectangle screenBounds = Screen.GetWorkingArea(rightCheck);
			if (rightCheck.IntersectsWith(screenBounds) && screenBounds.Height > cliprect.Height)
			{
				cliprect.Y = screenBounds.Bottom - cliprect.Height;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}

				//Try to the right top then;
				cliprect.Y = screenBounds.Top;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}
			}

			//Try above the current object
			cliprect.X = screenShapeBounds.Left;
			cliprect.Y = screenShapeBounds.Top - 10 - cliprect.Height;
			if (IsRectangleOnScreen(cliprect))
			{
				return cliprect.Location;
			}

			//In the case of the form being wider than the screen:
			Rectangle bottomCheck = new Rectangle(screenShapeBounds.Left, cliprect.Top, screenShapeBounds.Width, 1);
			screenBounds = Screen.GetWorkingArea(bottomCheck);
			if (bottomCheck.IntersectsWith(screenBounds) && screenBounds.Width > cliprect.Width)
			{
				//Try to the top right
				cliprect.X = screenBounds.Right - cliprect.Width;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}

				//Try to the top left then
				cliprect.X = screenBounds.Left;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}
			}

			//Try to the left
			cliprect.X = screenShapeBounds.Left - 10 - cliprect.Width;
			cliprect.Y = screenShapeBounds.Top;
			if (IsRectangleOnScreen(cliprect))
			{
				return cliprect.Location;
			}

			//If the form fits the right (height of the working area) of the left edge then check that.
			//In the case of the form being taller than the screen:
			Rectangle leftCheck = new Rectangle(cliprect.Left, screenShapeBounds.Top, 1, screenShapeBounds.Height);
			screenBounds = Screen.GetWorkingArea(leftCheck);
			if (leftCheck.IntersectsWith(screenBounds) && screenBounds.Height > cliprect.Height)
			{
				//Try to the left bottom
				cliprect.Y = screenBounds.Bottom - cliprect.Height;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}

				//Try to the left top then;
				cliprect.Y = screenBounds.Top;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}
			}

			//Try below the current object
			cliprect.X = screenShapeBounds.Left;
			cliprect.Y = screenShapeBounds.Bottom + 10;
			if (IsRectangleOnScreen(cliprect))
			{
				return cliprect.Location;
			}

			//If the form fits the top (width of the working area) of the bottom edge then check that.
			//In the case of the form being wider than the screen:
			bottomCheck = new Rectangle(screenShapeBounds.Left, cliprect.Bottom, screenShapeBounds.Width, 1);
			screenBounds = Screen.GetWorkingArea(bottomCheck);
			if (bottomCheck.IntersectsWith(screenBounds) && screenBounds.Width > cliprect.Width)
			{
				//Try to the bottom right
				cliprect.X = screenBounds.Right - cliprect.Width;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}

				//Try to the bottom left then
				cliprect.X = screenBounds.Left;
				if (IsRectangleOnScreen(cliprect))
				{
					return cliprect.Location;
				}
			}

			return null;
		}

		private void ControlMaxWidth(KryptonLabel textLabel)
		{
			// Height 0 leaves height unbounded. With a layout 200 wide, padding 0 and label
			// margins 3 and 3, the cap is 194.
			textLabel.MaximumSize = new Size(this.m_layout.Width - this.m_layout.Padding.Left - this.m_layout.Padding.Right - textLabel.Margin.Left - textLabel.Margin.Right, 0);
		}

		private void FadeForm( double opacity, int delay)
		{
			if (this.m_fadeHandler != null)
			{
				// Duration in ms is proportional to the opacity change: 400 ms for 0 to 1, 0.3 ×
				// 400 = 120 ms for 0.7 to 1.
				Int32 duration = (Int32)(Math.Abs(opacity - Opacity) * 400);
				this.m_fadeHandler.FadeTo(opacity, duration, delay);
			}
		}

		#region event handlers

		private void RefreshTimer_Tick(Object sender, EventArgs e)
		{
			Application.DoEvents(); //I need this to allow the pages to layout and participate in mouse events.
			UpdateShapeSelection();
		}

		private void OnMouseMove(Object sender, MouseEventArgs e)
		{
			// Fades only when hover changes with no button held, so dragging never alters opacity.
			if (UpdateMouseStatus() && IsAnyMouseButtonPressed() == false)
			{
				if (this.m_hasFocus || this.ContainsFocus)
				{
					FadeForm(1, 0);
				}
				else
				{
					FadeForm(0.7, 0);
				}
			}
		}

		private void OnMouseDown(Object sender, MouseEventArgs e)
		{
			// A press while the cursor isn't over the form fades it out after a 100 ms delay,
			// taking 280 ms from 0.7.
			if (this.m_hasFocus == false)
			{
				FadeForm(0, 100);
			}
		}

		private void OnMouseUp(Object sender, MouseEventArgs e)
		{
			// Every release re-queries the shape and fades to 1 or 0.7 even when the hover state
			// did not change.
			UpdateShapeSelection();
			this.UpdateMouseStatus();
			if (m_hasFocus || this.ContainsFocus)
			{
				FadeForm(1, 0);
			}
			else
			{
				FadeForm(0.7, 0);
			}
		}
		#endregion

		/// <summary>
		/// Fields are nulled after disposal so the null checks in OnClosed, OnVisibleChanged and
		/// FadeForm skip them.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}

				if (this.m_mouseHook != null)
				{
					this.m_mouseHook.Dispose();
					this.m_mouseHook = null;
				}

				if (this.m_fadeHandler != null)
				{
					this.m_fadeHandler.Dispose();
					this.m_fadeHandler = null;
				}

				if (this.m_refreshTimer != null)
				{
					this.m_refreshTimer.Stop();
					this.m_refreshTimer.Dispose();
					this.m_refreshTimer = null;
				}

				while (this.m_internalControlCollection.Count > 0)
				{
					ControlBase prop = this.m_internalControlCollection[0];
					prop.Dispose();
					this.m_internalControlCollection.RemoveAt(0);
				}

				if (this.m_proxyObject != null)
				{
					this.m_proxyObject.Dispose();
					this.m_proxyObject = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Four 1 px borders dock around a padded auto-size panel holding m_layout; the m_layout
		/// Resize handler recomputes the width cap only for direct label children.
		/// </summary>
		private void InitializeComponent()
		{
			this.borderLeft = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
			this.borderTop = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
			this.borderRight = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
			this.borderBottom = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
			this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.m_layout = new ButtonTablePanel();
			this.m_placeholder = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
			this.kryptonPanel1.SuspendLayout();
			this.m_layout.SuspendLayout();
			this.SuspendLayout();
			// 
			// borderLeft
			// 
			this.borderLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.borderLeft.Location = new System.Drawing.Point(0, 0);
			this.borderLeft.Name = "borderLeft";
			this.borderLeft.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.borderLeft.Size = new System.Drawing.Size(1, 66);
			// 
			// borderTop
			// 
			this.borderTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.borderTop.Location = new System.Drawing.Point(1, 0);
			this.borderTop.Name = "borderTop";
			this.borderTop.Size = new System.Drawing.Size(122, 1);
			// 
			// borderRight
			// 
			this.borderRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.borderRight.Location = new System.Drawing.Point(122, 1);
			this.borderRight.Name = "borderRight";
			this.borderRight.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.borderRight.Size = new System.Drawing.Size(1, 65);
			// 
			// borderBottom
			// 
			this.borderBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.borderBottom.Location = new System.Drawing.Point(1, 65);
			this.borderBottom.Name = "borderBottom";
			this.borderBottom.Size = new System.Drawing.Size(121, 1);
			// 
			// kryptonPanel1
			// 
			this.kryptonPanel1.AutoSize = true;
			this.kryptonPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.kryptonPanel1.Controls.Add(this.m_layout);
			this.kryptonPanel1.Location = new System.Drawing.Point(1, 1);
			this.kryptonPanel1.Margin = new System.Windows.Forms.Padding(1);
			this.kryptonPanel1.Name = "kryptonPanel1";
			this.kryptonPanel1.Padding = new System.Windows.Forms.Padding(6, 6, 3, 3);
			this.kryptonPanel1.Size = new System.Drawing.Size(45, 19);
			this.kryptonPanel1.TabIndex = 4;
			// 
			// m_layout
			// 
			this.m_layout.AutoSize = true;
			this.m_layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_layout.BackColor = System.Drawing.Color.Transparent;
			this.m_layout.ColumnCount = 1;
			this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_layout.Controls.Add(this.m_placeholder, 0, 0);
			this.m_layout.Location = new System.Drawing.Point(3, 3);
			this.m_layout.Margin = new System.Windows.Forms.Padding(0);
			this.m_layout.Name = "m_layout";
			this.m_layout.RowCount = 1;
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 13F));
			this.m_layout.Size = new System.Drawing.Size(39, 13);
			this.m_layout.TabIndex = 0;
			this.m_layout.Resize += new System.EventHandler((sender, e) =>
				{
					foreach (var item in this.m_layout.Controls)
					{
						KryptonLabel control = item as KryptonLabel;
						if(control != null)
						{
							ControlMaxWidth(control);
						}
					}
				});
			// 
			// m_placeholder
			// 
			this.m_placeholder.AutoSize = true;
			this.m_placeholder.Location = new System.Drawing.Point(3, 0);
			this.m_placeholder.Name = "m_placeholder";
			this.m_placeholder.Size = new System.Drawing.Size(33, 13);
			this.m_placeholder.TabIndex = 0;
			this.m_placeholder.Text = "Media";
			// 
			// SmartOptionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(123, 66);
			this.ControlBox = false;
			this.Controls.Add(this.kryptonPanel1);
			this.Controls.Add(this.borderBottom);
			this.Controls.Add(this.borderRight);
			this.Controls.Add(this.borderTop);
			this.Controls.Add(this.borderLeft);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SmartOptionsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Smart Options";
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
			this.kryptonPanel1.ResumeLayout(false);
			this.kryptonPanel1.PerformLayout();
			this.m_layout.ResumeLayout(false);
			this.m_layout.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
