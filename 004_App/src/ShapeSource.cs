/*
 * Gets the shapes selected in the active PowerPoint window through COM interop and releases the
 * COM objects it used.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.PowerPoint;

internal static class ShapeSource
{
	[DllImport("user32.dll", EntryPoint = "GetOpenClipboardWindow")]
	private extern static IntPtr GetOpenClipboardWindow();

	[DllImport("user32.dll", EntryPoint = "CloseClipboard", SetLastError = true)]
	private extern static bool CloseClipboard();

	/// <summary>
	/// The shapes selected in the active window (the shapes inside a group where those are selected), or null.
	/// </summary>
	internal static ShapeRange GetSelectedShapes()
	{
		DocumentWindow window = PowerPointHelper.GetActiveWindow();
		if (window == null)
			return null;
		Selection selection = window.Selection;
		try
		{
			// Only shape and text selections give a range. When shapes inside a group are
			// selected, the child range is returned instead of the whole group.
			if (selection.Type != PpSelectionType.ppSelectionShapes && selection.Type != PpSelectionType.ppSelectionText)
				return null;
			return selection.HasChildShapeRange ? selection.ChildShapeRange : selection.ShapeRange;
		}
		finally
		{
			// Runs on every path out of the try, including the return for other selection types.
			ComHelper.ReleaseComObject(selection);
			ComHelper.ReleaseComObject(window);
		}
	}

	private sealed class PointHolder
	{
		public PointF Point;
	}

	private sealed class BoundsHolder
	{
		public PointHolder Anchor;

		public SizeF Size;
	}
}
