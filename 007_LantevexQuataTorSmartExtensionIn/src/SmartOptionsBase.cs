/*
 * Base class for options implementations: Init stores the form and app in protected fields for
 * derived classes and returns false. As a MarshalByRefObject it keeps an unlimited remoting lease
 * until Dispose disconnects it.
 */
using System;

namespace Lantevex.QuataTor.SmartExtension.Interface
{
    public abstract class SmartOptionsBase : MarshalByRefObject, ISmartOptions
    {
        protected ISmartOptionsForm smartOptionsForm;
        protected IApp app;
        
        //NOTE: Live forever, until disposed.
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public virtual void Dispose()
        {
            //NOTE: Disconnect non-wrapped event handlers
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }
        
        public virtual bool Init(ISmartOptionsForm smartOptionsForm, IApp app)
        {
            this.smartOptionsForm = smartOptionsForm;
            this.app = app;
            
            return false;
        }
    }
}
