/*
 * Wraps an EventHandler in a MarshalByRefObject, so the exposed EventHandler delegate targets this
 * wrapper, which forwards each call to the handler given to the constructor. Its remoting lease
 * never expires, and Dispose disconnects it.
 */
using System;

namespace Lantevex.QuataTor.SmartExtension.Interface.Events
{
    public class EventHandlerWrapper : MarshalByRefObject, IDisposable
    {
        private EventHandler EventFire;

        public EventHandler EventHandler { get; private set; }

        public EventHandlerWrapper(EventHandler eventHandler)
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
