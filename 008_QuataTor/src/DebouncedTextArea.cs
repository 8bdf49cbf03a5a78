/*
 * Wraps a text box behind the extension-facing text area interface and delays its change notice.
 * Each edit in the box restarts a 300 ms timer, and TextChanged is raised only when the timer
 * fires with no newer edit in between. Margin, text, size, length and error state pass straight
 * through to the wrapped box, and the error flag is kept as the box's border colour itself.
 * Dispose unhooks the box's handler before it disposes the timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using Lantevex.QuataTor.Common.Utilities.Logging;

internal sealed class DebouncedTextArea : ControlBase, Lantevex.QuataTor.SmartExtension.Interface.Controls.ITextArea
{
    #region Constructors

    public DebouncedTextArea(KryptonTextBox kTextBox)
    {
        if (kTextBox == null)
            throw new ArgumentNullException("kTextBox");

        this._kTextBox = kTextBox;
        // This is the Windows Forms timer, so Tick runs on the UI thread. Stopping it inside Tick
        // makes each countdown fire once.
        _commitTimer = new Timer();
        _commitTimer.Interval = 300;
        _commitTimer.Tick += (s, evt) =>
                     {
                         _commitTimer.Stop();
                         RaiseTextChanged();
                     };
        kTextBox.TextChanged += kTextBox_TextChanged;
    }

    #endregion //Constructors

    public event EventHandler TextChanged;

    public Padding Margin
    {
        get
        {
            return _kTextBox.Margin;
        }
        set
        {
            _kTextBox.Margin = value;
        }
    }

    public string Text
    {
        get
        {
            return _kTextBox.Text;
        }
        set
        {
            _kTextBox.Text = value;
        }
    }

    public int Width
    {
        get
        {
            return _kTextBox.Width;
        }

        set
        {
            // Size is set to the new minimum so the box cannot stay larger than asked. For
            // example, a value of 200 with a minimum height of 20 gives a 200x20 box. The Height
            // setter below keeps the minimum width in the same way.
            _kTextBox.MinimumSize = new Size(value, _kTextBox.MinimumSize.Height);
            _kTextBox.Size = _kTextBox.MinimumSize;
        }
    }

    public int Height
    {
        get
        {
            return _kTextBox.Height;
        }
        set
        {
            _kTextBox.MinimumSize = new Size(_kTextBox.MinimumSize.Width, value);
            _kTextBox.Size = _kTextBox.MinimumSize;
        }
    }

    public bool AutoWidth
    {
        get
        {
            // Docking to the top stretches the box across its parent. Any other dock style reads
            // as false.
            return _kTextBox.Dock == DockStyle.Top;
        }
        set
        {
            _kTextBox.Dock = value ? DockStyle.Top : DockStyle.None;
        }
    }

    public int MaxLength
    {
        get
        {
            return _kTextBox.MaxLength;
        }
        set
        {
            _kTextBox.MaxLength = value;
        }
    }

    public bool HasError
    {
        get
        {
            // Color.Empty means no border override, so only a border colour set through this
            // property or elsewhere reads as an error.
            return _kTextBox.StateCommon.Border.Color1 != Color.Empty;
        }
        set
        {
            _kTextBox.StateCommon.Border.Color1 = value ? Color.Red : Color.Empty;
        }
    }

    public string Hint
    {
        get
        {
            return _hint;
        }
        set
        {
            _hint = value;
        }
    }

    public override void Dispose()
    {
        // The handler is removed first so that a late edit cannot restart a timer that has been
        // disposed and set to null.
        _kTextBox.TextChanged -= kTextBox_TextChanged;
        if (_commitTimer != null)
        {
            _commitTimer.Dispose();
            _commitTimer = null;
        }

        base.Dispose();
    }

    #region Event Raisers

    protected void RaiseTextChanged()
    {
        // Exceptions from subscribers are logged rather than rethrown, so a failing handler cannot
        // escape the timer's Tick.
        if (TextChanged != null)
        {
            try
            {
                TextChanged(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logger.Error("[OnTextChanged] Respected extensions should not throw exceptions.", e);
            }
        }
    }

    #endregion //Event Raisers

    #region Control Event Handlers

    /// <summary>
    /// Stop followed by Start resets the countdown. Keystrokes at 0, 100 and 200 ms therefore give
    /// a single TextChanged at about 500 ms.
    /// </summary>
    void kTextBox_TextChanged(object sender, EventArgs e)
    {
        _commitTimer.Stop();
        _commitTimer.Start();
    }

    #endregion //Control Event Handlers

    private KryptonTextBox _kTextBox;
    private Timer _commitTimer;
    private string _hint;
}
