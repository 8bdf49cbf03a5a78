using System;
using System.Drawing;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.UI.Common.Controls;

namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls
{
	/// <summary>
	/// One catalogue category in the download list: icon, name, description and price, drawn by
	/// the clock source. It takes the focus, and the focused row is the list's selection.
	/// </summary>
	internal sealed class CategoryPanel : WidgetBase
	{
		public static readonly Size ItemMargin = new Size(4, 4);

		private readonly ICategory category;
		private readonly ClockSource painter;

		public CategoryPanel(ShapeLibraryPanel owner, ICategory category, ClockSource painter) : base(owner)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}

			if (painter == null)
			{
				throw new ArgumentNullException("painter");
			}

			this.category = category;
			this.painter = painter;
		}

		public ICategory GetCategory()
		{
			return category;
		}

		public override bool CanReceiveFocus()
		{
			return true;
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

		protected override void OnUpdate()
		{
			SetHeight(painter.GetPreferredSize(GetParentControl()).Height);
			base.OnUpdate();
		}

		protected override void OnPaintContent(PaintEventArgs e)
		{
			painter.DrawItem(GetParentControl(), GetDisplayBounds(), e, category, null, 1.0f, IsFirstActive(), IsLastActive(),
				Focused, Focused);
		}
	}
}
