/*
 * Keeps remoting leases alive and logs lease activity under a name given at construction. The
 * lease manager calls Renewal on a registered sponsor when a lease nears expiry, and the returned
 * span extends it. TryGetLease finds the lease of a marshal-by-reference object and logs why when
 * it cannot.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Zalbevan
{
    public class RemoteLifetimeSponsor : MarshalByRefObject, ISponsor
    {
        private readonly String _name;
        public RemoteLifetimeSponsor(String name) => this._name = name;

        /// <summary>
        /// Returns false and logs in three cases: the object is not marshal-by-reference, it has no
        /// lease, or the lookup throws. A null object also ends up in the catch, because GetType()
        /// fails while the error message is being built.
        /// </summary>
        private Boolean TryGetLease(Object remoteObject, out ILease lease)
        {
            lease = null;
            try
            {
                if (!(remoteObject is MarshalByRefObject closeRemoteObject))
                {
                    Tracer.Error("Remoting: '" + this._name + "' invalid Lease request for Instance of '" + remoteObject.GetType().FullName + "'");
                    return false;
                }

                lease = RemotingServices.GetLifetimeService(closeRemoteObject) as ILease;
                if (lease == null)
                {
                    Tracer.Error("Remoting: '" + this._name + "' no Lease found for Instance of '" + remoteObject.GetType().FullName + "'");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Remoting: '" + this._name + "' Exception getting Lease");
            }
            return false;
        }

        public TimeSpan Renewal(ILease lease)
        {
            // The lease may be null, so the conditional access logs an empty state instead of
            // throwing.
            Tracer.Trace("Remoting: '" + this._name + "': Lease Requested (" + lease?.CurrentState + ")");
            // Each call grants two more minutes, whatever the lease's state.
            return TimeSpan.FromMinutes(2.0);
        }
    }
}
