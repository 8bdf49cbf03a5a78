/*
 * Paints a panel frame with the Krypton palette. PaintBorder draws the ListGroupCustom1 border
 * only when the palette turns that border on for the normal state. PaintOverlay fills the given
 * bounds with the system window colour. Both methods do nothing while no palette is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

internal sealed class FramePainter : PaletteRenderBase, IShapePainter, IRenderable, IDisposable
{
	public FramePainter()
	{
	}
	
	public void PaintBorder(Control control, Rectangle bounds, PaintEventArgs e)
	{
		if (this.Palette == null)
		{
			return;
		}

		IRenderer renderer = this.Palette.GetRenderer();

		using (RenderContext context = new RenderContext(control, e.Graphics, e.ClipRectangle, renderer))
		{
			this.BorderRedirect.Style = PaletteBorderStyle.ListGroupCustom1;
			if (this.BorderRedirect.GetBorderDraw(PaletteState.Normal) == InheritBool.True)
			{
				renderer.RenderStandardBorder.
					DrawBorder(context, bounds, this.BorderRedirect,
					           VisualOrientation.Top, PaletteState.Normal);
			}
		}
	}
	
	public void PaintOverlay(Rectangle bounds, PaintEventArgs e)
	{
		if (this.Palette == null)
		{
			return;
		}
		
		e.Graphics.FillRectangle(SystemBrushes.Window, bounds);
	}
}
