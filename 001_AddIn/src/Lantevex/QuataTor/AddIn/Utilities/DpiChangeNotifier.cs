/*
 * Watches window messages sent on the creating thread and raises DpiChanged when a window with the
 * overlapped-window style receives WM_DPICHANGED. The constructor installs a WH_CALLWNDPROC hook.
 * Its delegate reads each CWPSTRUCT, filters by message id and window style, and passes the DPI
 * pair to OnDpiChanged. Dispose removes the hook and frees the GCHandle that keeps the delegate
 * reachable.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Lantevex.QuataTor.Common.Utilities;

namespace Lantevex.QuataTor.AddIn.Utilities
{
	// Inside the namespace, so that Common's hook declarations are found before the global NativeMethods.
	using Lantevex.QuataTor.Common.Utilities.Native;

	public class DpiChangeNotifier : IDisposable
	{
		private const int GwlStyle = -16;
		private const long WsOverlappedWindow = 0x00CF0000L;
		private const uint WmDpiChanged = 0x02E0;
		private const int WhCallWndProc = 4;

		private NativeMethods.CallWndHookProc callWndHookProcedure; // Field must not be destroyed by GC.
		private IntPtr callWndHookProcedureHandle = IntPtr.Zero;
		private GCHandle callWndHookProcedurePointer;
		public event EventHandler<DpiChangedEventArgs> DpiChanged;

		public DpiChangeNotifier()
		{
			// On PowerPoint versions below 16 or Windows versions below 10 no hook is set, so
			// DpiChanged never fires.
			if (PowerPointHelper.GetPowerPointVersion() >= 16
				&& Environment.OSVersion.Version.Major >= 10)
			{
				SetDpiChangeHook();
			}
		}

		public void Dispose()
		{
			if (callWndHookProcedureHandle != IntPtr.Zero)
			{
				NativeMethods.UnhookWindowsHookEx(callWndHookProcedureHandle);
				// Zeroing the handle makes a second Dispose call skip unhooking.
				callWndHookProcedureHandle = IntPtr.Zero;
			}

			if (callWndHookProcedurePointer.IsAllocated)
			{
				callWndHookProcedurePointer.Free();
			}
		}

		protected void OnDpiChanged(IntPtr windowHandle, int dpiX, int dpiY)
		{
			if (DpiChanged != null)
			{
				DpiChanged(this, new DpiChangedEventArgs(windowHandle, dpiX, dpiY));
			}
		}

		private static bool IsWindowFromPpt(IntPtr windowHandle)
		{
			// 32-bit processes read the style with GetWindowLong and 64-bit processes use
			// GetWindowLongPtr.
			IntPtr windowInfo = (IntPtr.Size == 4) ? NativeMethods.GetWindowLong(windowHandle, GwlStyle)
				: NativeMethods.GetWindowLongPtr(windowHandle, GwlStyle);

			// Every style bit of WsOverlappedWindow must be present, so a window with only some of
			// them is rejected.
			return (windowInfo.ToInt64() & WsOverlappedWindow) == WsOverlappedWindow;
		}

		private void SetDpiChangeHook()
		{
			// Unhook, if a hook from this class was already registered previously.
			if (callWndHookProcedureHandle != IntPtr.Zero)
			{
				NativeMethods.UnhookWindowsHookEx(callWndHookProcedureHandle);
				callWndHookProcedureHandle = IntPtr.Zero;
			}

			// Set new hook proc.
			callWndHookProcedure = (code, wParam, lParam) =>
			{
				// Negative codes are passed straight on without reading lParam.
				if (code < 0)
				{
					// Do not process message.
					return NativeMethods.CallNextHookEx(callWndHookProcedureHandle, code, wParam, lParam);
				}

				// Marshal data from with Wndproc parmeters.
				var cwpStruct = (NativeMethods.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.CWPSTRUCT));

				if (cwpStruct.message == WmDpiChanged && IsWindowFromPpt(cwpStruct.hwnd))
				{
					// The low word of the message's wParam is the X DPI and the high word is the Y
					// DPI, so 0x00900090 gives 144 and 144.
					OnDpiChanged(cwpStruct.hwnd, Utils.LoWord((int)cwpStruct.wParam), Utils.HiWord((int)cwpStruct.wParam));
				}

				return NativeMethods.CallNextHookEx(callWndHookProcedureHandle, code, wParam, lParam);
			};

			callWndHookProcedurePointer = GCHandle.Alloc(callWndHookProcedure);
			// A zero module handle with the current thread id limits the hook to this thread's
			// messages.
			callWndHookProcedureHandle = NativeMethods.SetWindowsHookEx(WhCallWndProc,
				callWndHookProcedure, IntPtr.Zero, NativeMethods.GetCurrentThreadId());
		}
	}
}
