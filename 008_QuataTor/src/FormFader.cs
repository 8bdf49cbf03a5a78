/*
 * Animates a form's Opacity linearly from its current value to a target. It uses a 40 ms WinForms
 * timer, with a stopwatch as the time source. FadeTo records the start opacity and restarts both.
 * Each tick waits until the delay has passed, then interpolates, and snaps to the target once
 * delay plus duration has elapsed. Stop freezes the form at whatever opacity it has reached.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Windows.Forms;

[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
internal sealed class FormFader : IDisposable
{
    private readonly Form form;
    private Timer timer = new Timer();
    private Stopwatch stopWatch = new Stopwatch();

    int duration = 300;
    int delay;
    double originalOpacity;
    double destinationOpacity;

    public FormFader(Form form)
    {
        if (form == null)
            throw new ArgumentNullException("form");

        timer.Interval = 40;
        timer.Tick += new EventHandler(Timer_Tick);
        this.form = form;
    }

    public void Dispose()
    {
        if (timer != null)
        {
            timer.Stop();
            timer.Dispose();
            timer = null;
        }
    }

    public void FadeTo(double destinationOpacity, int duration, int delay)
    {
        if (duration < 0)
            throw new ArgumentOutOfRangeException("duration");

        if (delay < 0)
            throw new ArgumentOutOfRangeException("delay");

        // Any fade already running is halted first. So a call whose target equals the current
        // opacity still cancels the earlier fade.
        timer.Stop();

        if (form.Opacity == destinationOpacity)
            return;

        this.destinationOpacity = destinationOpacity;
        this.duration = duration;
        this.delay = delay;

        originalOpacity = form.Opacity;

        stopWatch.Reset();
        stopWatch.Start();
        timer.Start();
    }

    public void Stop()
    {
        timer.Stop();
        stopWatch.Stop();
    }

    void Timer_Tick(object sender, EventArgs e)
    {
        long currentDuration = stopWatch.ElapsedMilliseconds;

        // This check comes before the interpolation, so a zero duration jumps straight to the
        // target and the division below never sees zero.
        if (currentDuration >= delay + duration)
        {
            timer.Enabled = false;
            stopWatch.Stop();

            form.Opacity = destinationOpacity;
        }
        else if (currentDuration >= delay)
        {
            // Example: fading from 0 to 1 with delay 100 and duration 300, a tick at 250 ms gives
            // 0 + 1·(150/300) = 0.5.
            form.Opacity = originalOpacity + (destinationOpacity - originalOpacity) * ((float)(currentDuration - delay) / (float)duration);
        }
    }
}
