// Stand-in for Add-in Express (AddinExpress.MSO): the add-in module base, its events and their argument types.
// The host (PowerPoint's part) sets the Host* properties and raises each event through the Raise* methods;
// an exception thrown by a handler is passed to OnError, as the framework does.
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public enum ADXOfficeHostApp { ohaPowerPoint }
    public enum OfficeColorScheme { Blue, Silver, Black, White, LightGray, DarkGray, Colorful }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXError_EventHandler(ADXErrorEventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);
    public delegate void OfficeColorSchemeChanged_EventHandler(object sender, OfficeColorScheme theme);

    public class ADXErrorEventArgs : EventArgs
    {
        public ADXErrorEventArgs(Exception error) { ADXError = error; }
        public Exception ADXError { get; }
        public bool Handled { get; set; }
    }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message) { Message = message; }
        public int Message { get; }
    }

    public class ADXAddinModule : Component
    {
        private readonly Control messenger = new Control();

        public ADXAddinModule()
        {
            CurrentInstance = this;
            TaskPanes = new ADXTaskPanesCollection(this);
            // The hidden window through which SendMessage comes back on this (the UI) thread.
            IntPtr handle = messenger.Handle;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; set; }
        public string HostName { get; set; }
        public string HostVersion { get; set; }
        public int HostMajorVersion => int.TryParse(HostVersion?.Split('.')[0], out int major) ? major : 0;
        public int HostBitness { get; set; } = IntPtr.Size * 8;
        public OfficeColorScheme OfficeColorScheme { get; private set; }
        public string AddinName { get; set; }
        public string Description { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public ADXTaskPanesCollection TaskPanes { get; }

        public event ADXEvents_EventHandler AddinInitialize, AddinStartupComplete, AddinBeginShutdown, AddinFinalize;
        public event EventHandler OnRegister;
        public event ADXError_EventHandler OnError;
        public event ADXSendMessage_EventHandler OnSendMessage;
        public event ADXTaskPaneBeforeCreate_EventHandler OnTaskPaneBeforeCreate;
        public event ADXTaskPaneAfterCreate_EventHandler OnTaskPaneAfterCreate;
        public event ADXTaskPaneBeforeShow_EventHandler OnTaskPaneBeforeShow;
        public event ADXTaskPaneAfterShow_EventHandler OnTaskPaneAfterShow;
        public event ADXTaskPaneBeforeDestroy_EventHandler OnTaskPaneBeforeDestroy;
        public event OfficeColorSchemeChanged_EventHandler OfficeColorSchemeChanged;

        public virtual IContainer GetContainer() => null;

        public virtual void UninstallControls() { }

        /// <summary>Posts the message; OnSendMessage receives it later on the thread that made the module.</summary>
        public void SendMessage(int message)
        {
            messenger.BeginInvoke(new Action(() => Fire(() => OnSendMessage?.Invoke(this, new ADXSendMessageEventArgs(message)))));
        }

        public void RaiseAddinInitialize() => Fire(() => AddinInitialize?.Invoke(this, EventArgs.Empty));
        public void RaiseAddinStartupComplete() => Fire(() => AddinStartupComplete?.Invoke(this, EventArgs.Empty));
        public void RaiseAddinBeginShutdown() => Fire(() => AddinBeginShutdown?.Invoke(this, EventArgs.Empty));
        public void RaiseAddinFinalize() => Fire(() => AddinFinalize?.Invoke(this, EventArgs.Empty));
        public void RaiseOnRegister() => Fire(() => OnRegister?.Invoke(this, EventArgs.Empty));

        public void RaiseOfficeColorSchemeChanged(OfficeColorScheme scheme)
        {
            OfficeColorScheme = scheme;
            Fire(() => OfficeColorSchemeChanged?.Invoke(this, scheme));
        }

        /// <summary>Passes an error to OnError; one no handler marks as handled is written to the trace.</summary>
        public void RaiseOnError(Exception error)
        {
            var e = new ADXErrorEventArgs(error);
            try { OnError?.Invoke(e); }
            catch (Exception ex) { Trace.TraceError(ex.ToString()); }
            if (!e.Handled) Trace.TraceError(error.ToString());
        }

        /// <summary>A document window opened: every task pane gets its instance there, with its control.</summary>
        public void RaiseTaskPanesCreate(object window)
        {
            foreach (ADXTaskPane pane in TaskPanes)
            {
                var create = new ADXTaskPaneCreateEventArgs(window);
                Fire(() => OnTaskPaneBeforeCreate?.Invoke(pane, create));
                if (create.Cancel) continue;
                var instance = pane.CreateInstance(window);
                Fire(() => OnTaskPaneAfterCreate?.Invoke(pane, instance, instance.Control));
                var show = new ADXTaskPaneShowEventArgs(instance);
                Fire(() => OnTaskPaneBeforeShow?.Invoke(pane, show));
                if (show.Cancel) continue;
                instance.Visible = true;
                Fire(() => OnTaskPaneAfterShow?.Invoke(pane, instance));
            }
        }

        /// <summary>A document window closes: its task pane instances and their controls go.</summary>
        public void RaiseTaskPanesDestroy(object window)
        {
            foreach (ADXTaskPane pane in TaskPanes)
            {
                var instance = pane[window];
                if (instance == null) continue;
                Fire(() => OnTaskPaneBeforeDestroy?.Invoke(pane, instance));
                pane.DestroyInstance(window);
            }
        }

        protected static void ADXRegister(Type t)
        {
            var module = (ADXAddinModule)Activator.CreateInstance(t);
            try
            {
                module.RaiseOnRegister();
                using (var key = Registry.CurrentUser.CreateSubKey(AddinKey(t)))
                {
                    key.SetValue("FriendlyName", module.AddinName ?? t.FullName);
                    key.SetValue("Description", module.Description ?? string.Empty);
                    // The stub always writes LoadBehavior 3, which Office reads as connected and
                    // loaded at startup. Add-in Express instead takes this value from the module's
                    // LoadBehavior setting.
                    key.SetValue("LoadBehavior", 3);
                }
            }
            finally
            {
                module.Dispose();
            }
        }

        protected static void ADXUnregister(Type t) => Registry.CurrentUser.DeleteSubKeyTree(AddinKey(t), false);

        private static string AddinKey(Type t) => @"Software\Microsoft\Office\PowerPoint\Addins\" + (ProgId(t) ?? t.FullName);

        internal static string ProgId(Type t) => (Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute), false) as ProgIdAttribute)?.Value;

        /// <summary>Runs a raise of an event; what a handler throws goes to the current module's OnError.</summary>
        internal static void Fire(Action raise)
        {
            try { raise(); }
            catch (Exception ex)
            {
                if (CurrentInstance != null) CurrentInstance.RaiseOnError(ex);
                else Trace.TraceError(ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GetContainer()?.Dispose();
                messenger.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class ADXTaskPanesCollection : CollectionBase
    {
        private readonly ADXAddinModule module;

        internal ADXTaskPanesCollection(ADXAddinModule module) { this.module = module; }

        public ADXTaskPane this[int index] => (ADXTaskPane)List[index];

        public int Add(ADXTaskPane pane)
        {
            pane.Module = module;
            return List.Add(pane);
        }
    }
}
