// Stand-in for Add-in Express (AddinExpress.MSO): custom task panes, one instance per document window, each
// holding the control made from ControlProgID the way COM would (a [ProgId] class of the add-in's assemblies).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace AddinExpress.MSO
{
    public enum ADXCTPOutlookWindow { None }

    public delegate void ADXTaskPaneBeforeCreate_EventHandler(object sender, ADXTaskPaneCreateEventArgs e);
    public delegate void ADXTaskPaneAfterCreate_EventHandler(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance, object control);
    public delegate void ADXTaskPaneBeforeShow_EventHandler(object sender, ADXTaskPaneShowEventArgs e);
    public delegate void ADXTaskPaneAfterShow_EventHandler(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance);
    public delegate void ADXTaskPaneBeforeDestroy_EventHandler(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance);
    public delegate void ADXCustomTaskPane_EventHandler(object sender, object e);

    public class ADXTaskPaneCreateEventArgs : EventArgs
    {
        public ADXTaskPaneCreateEventArgs(object window) { Window = window; }
        public object Window { get; }
        public bool Cancel { get; set; }
    }

    public class ADXTaskPaneShowEventArgs : EventArgs
    {
        public ADXTaskPaneShowEventArgs(object instance) { Instance = instance; }
        public object Instance { get; }
        public bool Cancel { get; set; }
    }

    public class ADXTaskPane : Component
    {
        private readonly Dictionary<object, ADXCustomTaskPaneInstance> instances = new Dictionary<object, ADXCustomTaskPaneInstance>();
        private bool visible = true;

        public ADXTaskPane(IContainer container) { container?.Add(this); }

        internal ADXAddinModule Module { get; set; }
        public string ControlProgID { get; set; }
        public string Title { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ADXCTPOutlookWindow OutlookWindows { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXCustomTaskPane_EventHandler DockPositionStateChange, VisibleStateChange;

        /// <summary>Shows or hides the pane in every window; new windows start from the module's show events.</summary>
        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                foreach (var instance in instances.Values.ToArray()) instance.Visible = value;
            }
        }

        /// <summary>The instance in the given document window, or null where there is none.</summary>
        public ADXCustomTaskPaneInstance this[object window] =>
            window != null && instances.TryGetValue(window, out var instance) ? instance : null;

        internal ADXCustomTaskPaneInstance CreateInstance(object window)
        {
            object control = null;
            ADXAddinModule.Fire(() => control = Activator.CreateInstance(FindControlType()));
            return instances[window] = new ADXCustomTaskPaneInstance(this, window, control);
        }

        internal void DestroyInstance(object window)
        {
            (this[window]?.Control as IDisposable)?.Dispose();
            instances.Remove(window);
        }

        private Type FindControlType()
        {
            var root = (Module ?? ADXAddinModule.CurrentInstance).GetType().Assembly;
            var assemblies = new[] { root }.Concat(root.GetReferencedAssemblies().Select(Load)).Where(a => a != null && !a.GlobalAssemblyCache);
            foreach (var type in assemblies.SelectMany(Types))
            {
                if (ControlProgID != null && ADXAddinModule.ProgId(type) == ControlProgID) return type;
            }
            throw new COMException("Class not registered: ProgID '" + ControlProgID + "'", unchecked((int)0x80040154));
        }

        private static Assembly Load(AssemblyName name)
        {
            try { return Assembly.Load(name); }
            catch (Exception) { return null; }
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var window in instances.Keys.ToArray()) DestroyInstance(window);
            }
            base.Dispose(disposing);
        }

        /// <summary>The pane in one document window; it is also the Office CustomTaskPane passed to the state events.</summary>
        public class ADXCustomTaskPaneInstance : CustomTaskPane
        {
            private readonly ADXTaskPane pane;
            private bool visible;
            private MsoCTPDockPosition dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            private int width, height;

            internal ADXCustomTaskPaneInstance(ADXTaskPane pane, object window, object control)
            {
                this.pane = pane;
                Window = window;
                Control = control;
                Width = pane.Width;
                Height = pane.Height;
            }

            public object Control { get; }
            public object ContentControl => Control;
            public object Window { get; }

            public bool Visible
            {
                get => visible;
                set
                {
                    if (visible == value) return;
                    visible = value;
                    ADXAddinModule.Fire(() => pane.VisibleStateChange?.Invoke(pane, this));
                }
            }

            public MsoCTPDockPosition DockPosition
            {
                get => dockPosition;
                set
                {
                    if (dockPosition == value) return;
                    dockPosition = value;
                    ADXAddinModule.Fire(() => pane.DockPositionStateChange?.Invoke(pane, this));
                }
            }

            // The pane's size is its control's size.
            public int Width
            {
                get => Control is Control c ? c.Width : width;
                set { width = value; if (Control is Control c) c.Width = value; }
            }

            public int Height
            {
                get => Control is Control c ? c.Height : height;
                set { height = value; if (Control is Control c) c.Height = value; }
            }
        }
    }
}
