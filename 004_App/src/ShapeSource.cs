using System;
using System.Drawing;
using System.Runtime.InteropServices;

internal static class ShapeSource
{
	/// <summary>
	/// Returns the handle of the window that has the clipboard open, or zero if none.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "GetOpenClipboardWindow")]
	private extern static IntPtr GetOpenClipboardWindow();

	[DllImport("user32.dll", EntryPoint = "CloseClipboard", SetLastError = true)]
	private extern static bool CloseClipboard();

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
