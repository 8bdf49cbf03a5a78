/*
 * Checks whether the assigned Krypton palette comes from the Office 2007 or Office 2010 palette
 * families.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

internal sealed class OfficePaletteDetector : PaletteRenderBase, IPaletteAware, IDisposable
{
	public OfficePaletteDetector()
	{
	}
	public bool IsOffice2007Or2010Palette()
	{
		// A null Palette fails both type tests and yields false.
		if (this.Palette is PaletteOffice2007Base || this.Palette is PaletteOffice2010Base)
		{
			return true;
		}
		return false;
	}
}
