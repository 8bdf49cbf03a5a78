using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lantevex.QuataTor.UI.Common.Utilities.MouseHook
{
    /// <summary>
    /// Reports mouse moves, presses and releases anywhere on the screen while enabled. A low-level hook
    /// (user32) does not exist under Mono, so the mouse state is polled on the UI thread.
    /// </summary>
    public sealed class GlobalMouseHook : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 50 };
        private Point lastPosition = Control.MousePosition;
        private MouseButtons lastButtons = Control.MouseButtons;

        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;

        public GlobalMouseHook()
        {
            timer.Tick += OnTick;
        }

        public bool Enabled
        {
            get { return timer.Enabled; }
            set { timer.Enabled = value; }
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        private void OnTick(object sender, EventArgs e)
        {
            Point position = Control.MousePosition;
            MouseButtons buttons = Control.MouseButtons;
            if (position != lastPosition)
                Raise(MouseMove, buttons, position, false, false);
            MouseButtons pressed = buttons & ~lastButtons, released = lastButtons & ~buttons;
            if (pressed != MouseButtons.None)
                Raise(MouseDown, pressed, position, true, false);
            if (released != MouseButtons.None)
                Raise(MouseUp, released, position, false, true);
            lastPosition = position;
            lastButtons = buttons;
        }

        private void Raise(MouseEventHandler handler, MouseButtons buttons, Point position, bool isDown, bool isUp)
        {
            if (handler != null)
                handler(this, new ExtendedMouseEventArgs(buttons, isDown || isUp ? 1 : 0, position, 0, 0, isDown, isUp));
        }
    }

    /// <summary>
    /// The low-level mouse hook structure (MSLLHOOKSTRUCT); the wheel delta is the high word of mouseData.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct NativeMouseData
    {
        [FieldOffset(0)] public Point mousePoint;
        [FieldOffset(10)] public short mouseData;
        [FieldOffset(12)] public int flags;
    }
}
