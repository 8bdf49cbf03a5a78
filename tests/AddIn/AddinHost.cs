using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Lantevex.QuataTor.AddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Application = System.Windows.Forms.Application;

// The module writes its settings to the registry and the UI shares one global palette: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lantevex.QuataTor.Tests.AddIn
{
    /// <summary>The add-in module started as PowerPoint starts it, through the Add-in Express and Office stand-ins.</summary>
    public abstract class AddinHost : IDisposable
    {
        internal readonly Microsoft.Office.Interop.PowerPoint.Application App = new Microsoft.Office.Interop.PowerPoint.Application();
        internal readonly Slide Slide;
        internal readonly AddinModule Module;

        protected AddinHost()
        {
            Presentation presentation = App.Presentations.Add(MsoTriState.msoTrue);
            Slide = presentation.Slides.AddSlide(1, presentation.SlideMaster.CustomLayouts[1]);
            Module = new AddinModule { HostApplication = App, HostName = "PowerPoint", HostVersion = "16.0" };
            var events = Module.GetContainer().Components.OfType<ADXPowerPointAppEvents>().Single();
            App.WindowSelectionChange += selection => events.RaiseWindowSelectionChange(selection);
            Module.RaiseAddinInitialize();
            Module.RaiseAddinStartupComplete();
        }

        public void Dispose()
        {
            Module.RaiseAddinBeginShutdown();
            Module.RaiseTaskPanesDestroy(App.ActiveWindow);
            Module.RaiseAddinFinalize();
            Module.Dispose();
        }

        internal ADXRibbonButton Button(string caption) =>
            Module.GetContainer().Components.OfType<ADXRibbonButton>().Single(b => b.Caption == caption);

        /// <summary>Runs the action on the first open form of the type (and type name), from the modal loop that shows it.</summary>
        internal static IDisposable OnDialog<T>(Action<T> action, string typeName = null) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => typeName == null || f.GetType().Name == typeName);
                if (form == null) return;
                timer.Stop();
                action(form);
            };
            timer.Start();
            return timer;
        }

        internal static IEnumerable<T> All<T>(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));

        /// <summary>Pumps the UI thread's messages until the condition holds, for at most five seconds.</summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
