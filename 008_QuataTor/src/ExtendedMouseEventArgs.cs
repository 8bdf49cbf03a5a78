/*
 * Turns a Win32 mouse message, and the native structure its lParam points to, into MouseEventArgs
 * with extra values: press, release, a separate click count and a handled mark. FromWindowMessage
 * copies the structure and passes it to FromNativeMouseData, which picks the button, clicks and
 * down/up state from the message identifier. Handlers can call SetHandled on the result; the other
 * extra values are fixed at construction.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lantevex.QuataTor.UI.Common.Utilities.MouseHook;

internal sealed class ExtendedMouseEventArgs : MouseEventArgs
{
  /// <summary>
  /// Standard Windows mouse message identifiers; only these are recognised in FromNativeMouseData.
  /// </summary>
  private const int WM_LBUTTONDOWN = 0x0201;
  private const int WM_LBUTTONUP = 0x0202;
  private const int WM_LBUTTONDBLCLK = 0x0203;
  private const int WM_RBUTTONDOWN = 0x0204;
  private const int WM_RBUTTONUP = 0x0205;
  private const int WM_RBUTTONDBLCLK = 0x0206;
  private const int WM_MBUTTONDOWN = 0x0207;
  private const int WM_MBUTTONUP = 0x0208;
  private const int WM_MBUTTONDBLCLK = 0x0209;
  private const int WM_MOUSEWHEEL = 0x020A;
  private const int WM_XBUTTONDOWN = 0x020B;
  private const int WM_XBUTTONUP = 0x020C;
  private const int WM_XBUTTONDBLCLK = 0x020D;

  /// <summary>
  /// clicks goes to the base Clicks property, while clickCount is stored separately and read back
  /// through GetClickCount.
  /// </summary>
  internal ExtendedMouseEventArgs(
    MouseButtons buttons,
    int clicks,
    Point point,
    int wheelDelta,
    int clickCount,
    bool isDown,
    bool isUp)
    : base(buttons, clicks, point.X, point.Y, wheelDelta)
  {
    this.SetIsDown(isDown);
    this.SetIsUp(isUp);
    this.SetClickCount(clickCount);
  }

  public bool GetHandled()
  {
    return this.isHandled;
  }

  /// <summary>
  /// Nothing in this type reads the flag; it starts false and is left to whoever receives the
  /// event.
  /// </summary>
  public void SetHandled(bool value)
  {
    this.isHandled = value;
  }

  public bool HasWheelDelta()
  {
    // True for any nonzero delta, positive or negative.
    return !(this.Delta == 0);
  }

  public bool HasClicks()
  {
    return this.Clicks > 0;
  }

  public bool IsDown()
  {
    return this.isDown;
  }

  private void SetIsDown(bool value)
  {
    this.isDown = value;
  }

  public bool IsUp()
  {
    return this.isUp;
  }

  private void SetIsUp(bool value)
  {
    this.isUp = value;
  }

  public int GetClickCount()
  {
    return this.clickCount;
  }

  private void SetClickCount(int value)
  {
    this.clickCount = value;
  }

  internal Point GetLocation()
  {
    return new Point(this.X, this.Y);
  }

  /// <summary>
  /// lParam must point to a block laid out as NativeMouseData; Marshal.PtrToStructure copies it
  /// into a managed value before decoding.
  /// </summary>
  internal static ExtendedMouseEventArgs FromWindowMessage(
    int messageType,
    IntPtr lParam)
  {
    var nativeMouseData =
      (NativeMouseData)Marshal.PtrToStructure(
        lParam,
        typeof(NativeMouseData));

    return FromNativeMouseData(
      messageType,
      nativeMouseData);
  }

  /// <summary>
  /// The copy keeps the button, location, delta, click count and down/up flags, but its base Clicks
  /// is always 2 and its handled flag starts false again.
  /// </summary>
  internal ExtendedMouseEventArgs Clone()
  {
    return new ExtendedMouseEventArgs(
      this.Button,
      2,
      this.GetLocation(),
      this.Delta,
      this.GetClickCount(),
      this.IsDown(),
      this.IsUp());
  }

  /// <summary>
  /// Press and release messages give one click; double-click messages give two and count as a
  /// press. For example, WM_RBUTTONDBLCLK yields Right, 2 clicks, IsDown true and IsUp false.
  /// </summary>
  static private ExtendedMouseEventArgs FromNativeMouseData(
    int messageType,
    NativeMouseData nativeMouseData)
  {
    var buttons = MouseButtons.None;
    var wheelDelta = (short)0;
    var clicks = 0;
    bool isDown = false;
    bool isUp = false;

    switch (messageType)
    {
      case WM_LBUTTONDOWN:
        isDown = true;
        buttons = MouseButtons.Left;
        clicks = 1;
        break;

      case WM_LBUTTONUP:
        isUp = true;
        buttons = MouseButtons.Left;
        clicks = 1;
        break;

      case WM_LBUTTONDBLCLK:
        isDown = true;
        buttons = MouseButtons.Left;
        clicks = 2;
        break;

      case WM_RBUTTONDOWN:
        isDown = true;
        buttons = MouseButtons.Right;
        clicks = 1;
        break;

      case WM_RBUTTONUP:
        isUp = true;
        buttons = MouseButtons.Right;
        clicks = 1;
        break;

      case WM_RBUTTONDBLCLK:
        isDown = true;
        buttons = MouseButtons.Right;
        clicks = 2;
        break;

      case WM_MBUTTONDOWN:
        isDown = true;
        buttons = MouseButtons.Middle;
        clicks = 1;
        break;

      case WM_MBUTTONUP:
        isUp = true;
        buttons = MouseButtons.Middle;
        clicks = 1;
        break;

      case WM_MBUTTONDBLCLK:
        isDown = true;
        buttons = MouseButtons.Middle;
        clicks = 2;
        break;

      // A wheel message carries only the delta: the button stays None, clicks stay 0, and neither
      // IsDown nor IsUp is set.
      case WM_MOUSEWHEEL:
        wheelDelta = nativeMouseData.mouseData;
        break;

      case WM_XBUTTONDOWN:
        // A mouseData of exactly 1 means XButton1; every other value is treated as XButton2.
        buttons = nativeMouseData.mouseData == 1 ?
          MouseButtons.XButton1 : MouseButtons.XButton2;
        isDown = true;
        clicks = 1;
        break;

      case WM_XBUTTONUP:
        buttons = nativeMouseData.mouseData == 1 ?
          MouseButtons.XButton1 : MouseButtons.XButton2;
        isUp = true;
        clicks = 1;
        break;

      case WM_XBUTTONDBLCLK:
        isDown = true;
        buttons = nativeMouseData.mouseData == 1 ?
          MouseButtons.XButton1 : MouseButtons.XButton2;
        clicks = 2;
        break;
    }

    // Messages not listed, such as a mouse move, arrive here with no button, no clicks and zero
    // delta, keeping only the point. The structure's flags value becomes the count that
    // GetClickCount returns.
    var mouseArgs = new ExtendedMouseEventArgs(
      buttons,
      clicks,
      nativeMouseData.mousePoint,
      wheelDelta,
      nativeMouseData.flags,
      isDown,
      isUp);

    return mouseArgs;
  }

  private bool isHandled;
  private bool isDown;
  private bool isUp;
  private int clickCount;
}
