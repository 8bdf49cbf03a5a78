using System;
using System.Windows.Forms;
using Lantevex.QuataTor.UI.Common.Controls;

namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls
{
	/// <summary>
	/// Title row of a library or category, painted as a menu row; an expandable header shows a
	/// bullet and toggles its checked (expanded) state on click, Space or Enter.
	/// </summary>
	internal sealed class CategoryHeader : WidgetBase
	{
		private readonly IRenderContext context;
		private readonly int indent;
		private string text = string.Empty;
		private bool expandable = true;
		private bool selectable = true;
		private bool isChecked;
		private event EventHandler<StateEventArgs> valueChanged;

		public CategoryHeader(ContentItem parent, IRenderContext context, int indent) : base(parent)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.context = context;
			this.indent = indent;
			SetHeight(context.GetCheckSize());
		}

		public void AddValueChanged(EventHandler<StateEventArgs> handler)
		{
			valueChanged += handler;
		}

		public void RemoveValueChanged(EventHandler<StateEventArgs> handler)
		{
			valueChanged -= handler;
		}

		public void SetExpandable(bool value)
		{
			expandable = value;
		}

		public void SetSelectable(bool value)
		{
			selectable = value;
		}

		public void SetText(string value)
		{
			text = value;
			Refresh();
		}

		public bool GetChecked()
		{
			return isChecked;
		}

		public void SetChecked(bool value)
		{
			SetChecked(value, false);
		}

		public override bool CanReceiveFocus()
		{
			return selectable;
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			Refresh();
		}

		public override void OnMouseLeave()
		{
			base.OnMouseLeave();
			Refresh();
		}

		public override void OnMouseClick(System.Drawing.Point location, MouseButtons buttons)
		{
			if (expandable && buttons == MouseButtons.Left)
			{
				SetChecked(!isChecked, true);
			}
		}

		public override void OnKeyDown(Keys key, Keys modifiers)
		{
			if (expandable && (key == Keys.Space || key == Keys.Return))
			{
				SetChecked(!isChecked, true);
			}
		}

		/// <summary>
		/// The event's state tells a change made by the user (true) from one made by code.
		/// </summary>
		private void SetChecked(bool value, bool byUser)
		{
			if (value != isChecked)
			{
				isChecked = value;
				Refresh();
				if (valueChanged != null)
				{
					valueChanged(this, new StateEventArgs(byUser));
				}
			}
		}

		protected override void OnPaintContent(PaintEventArgs e)
		{
			context.PaintCheckBox(GetParentControl(), GetDisplayBounds(), e, text, indent > 0, IsFirstActive(), isChecked,
				selectable && Focused, expandable, false, indent);
		}
	}
}
