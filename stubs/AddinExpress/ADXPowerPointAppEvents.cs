// Stand-in for Add-in Express (AddinExpress.MSO): the PowerPoint application events, raised by the host.
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);

    public class ADXPowerPointAppEvents : Component
    {
        public ADXPowerPointAppEvents(IContainer container) { container?.Add(this); }

        public event ADXHostActiveObject_EventHandler WindowSelectionChange, SlideShowBegin, SlideShowEnd;
        public event ADXHostWindow_EventHandler WindowActivate, WindowDeactivate;

        public void RaiseWindowSelectionChange(object selection) => ADXAddinModule.Fire(() => WindowSelectionChange?.Invoke(this, selection));
        public void RaiseSlideShowBegin(object slideShowWindow) => ADXAddinModule.Fire(() => SlideShowBegin?.Invoke(this, slideShowWindow));
        public void RaiseSlideShowEnd(object presentation) => ADXAddinModule.Fire(() => SlideShowEnd?.Invoke(this, presentation));
        public void RaiseWindowActivate(object presentation, object window) => ADXAddinModule.Fire(() => WindowActivate?.Invoke(this, presentation, window));
        public void RaiseWindowDeactivate(object presentation, object window) => ADXAddinModule.Fire(() => WindowDeactivate?.Invoke(this, presentation, window));
    }
}
