/*
 * Logs every remoting tracking event under a fixed name while the handler is registered.
 * Construction registers the instance with the process-wide TrackingServices list. From then on,
 * the runtime calls MarshaledObject, UnmarshaledObject and DisconnectedObject as objects cross
 * remoting boundaries or are disconnected. Dispose removes the handler again.
 */
using System;
using System.Runtime.Remoting.Services;

namespace Zalbevan
{
    public sealed class RemoteTrackingHandler : ITrackingHandler, IDisposable
    {
        private readonly String _name;
        public RemoteTrackingHandler(String name)
        {
            this._name = name;
            // A failed registration is only traced, so construction always succeeds. In that case
            // the handler receives no callbacks.
            try
            {
                TrackingServices.RegisterTrackingHandler(this);
                Tracer.Trace("Remoting Started: '" + this._name + "'");
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, "Remoting Failed to Start: '" + this._name + "'");
            }
        }

        public void Dispose()
        {
            // Without this call the handler stays in the global list and keeps receiving
            // callbacks. As with registration, a failure is only traced.
            try
            {
                TrackingServices.UnregisterTrackingHandler(this);
                Tracer.Trace("Remoting Stopped: '" + this._name + "'");
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, "Remoting Failed to Stop: '" + this._name + "'");
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The ObjRef is ignored; only the object's full type name is logged.
        /// </summary>
        public void MarshaledObject(Object obj, System.Runtime.Remoting.ObjRef objRef)
        {
            Tracer.Trace("Remoting: '" + this._name + "' Marshaled Instance of '" + obj.GetType().FullName + "'");
        }

        public void UnmarshaledObject(Object obj, System.Runtime.Remoting.ObjRef objRef)
        {
            Tracer.Trace("Remoting: '" + this._name + "' UnMarshaled Instance of '" + obj.GetType().FullName + "'");
        }

        public void DisconnectedObject(Object obj)
        {
            Tracer.Trace("Remoting: '" + this._name + "' Disconnected Instance of '" + obj.GetType().FullName + "'");
        }
    }
}
