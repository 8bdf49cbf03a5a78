/*
 * Generic counterpart of the EventHandler wrapper for EventHandler<TEventArgs>: the exposed
 * delegate calls into this MarshalByRefObject, which forwards sender and arguments to the handler
 * passed in. The remoting lease never expires until Dispose disconnects the object.
 */
using System;

namespace Lantevex.QuataTor.SmartExtension.Interface.Events
{
    public class EventHandlerWrapper<TEventArgs> : MarshalByRefObject, IDisposable
        where TEventArgs : EventArgs
    {
        private EventHandler<TEventArgs> EventFire;

        public EventHandler<TEventArgs> EventHandler { get; private set; }

        public EventHandlerWrapper(EventHandler<TEventArgs> eventHandler)
        {
            EventFire += eventHandler;

            EventHandler = (sender, e) => EventFire(sender, e);
        }

        public override object InitializeLifetimeService()
        {
            //NOTE: Live forever, until unhooked.
            return null;
        }

        public void Dispose()
        {
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }
    }
}
