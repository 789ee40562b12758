using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Maps.Network
{
    /// <summary>
    /// The host creates the manager and hands it to plug-ins. It schedules the requests of all its
    /// web clients: at most two run at once, and a waiting request starts highest priority first,
    /// in the order asked within one priority.
    /// </summary>
    public sealed class NetworkManager : NetworkManagerContract
    {
        // HTTP/1.1's two connections, ServicePointManager's default.
        const int MaxRunningRequests = 2;

        readonly object _sync = new object();
        readonly List<NetworkRequest> _waiting = new List<NetworkRequest>();
        int _running;

        public override event EventHandler Idle;

        public override PrioritizedWebClient CreatePrioritizedWebClient()
        {
            return new NetworkWebClient(this);
        }

        public override PrioritizedHttpTransportBindingElement CreatePrioritizedHttpTransportBindingElement()
        {
            return new NetworkHttpTransportBindingElement();
        }

        internal void Enqueue(NetworkRequest request)
        {
            lock (_sync)
            {
                if (_running == MaxRunningRequests)
                {
                    _waiting.Add(request);
                    return;
                }

                _running++;
            }

            request.Start();
        }

        /// <summary>
        /// Gives back the slot of a completed request, whatever its outcome, to the next waiting
        /// one; with none waiting and none running, the network has gone idle.
        /// </summary>
        internal void Release()
        {
            NetworkRequest next = null;
            bool idle;
            lock (_sync)
            {
                foreach (NetworkRequest request in _waiting)
                {
                    if (next == null || request.Priority > next.Priority)
                    {
                        next = request;
                    }
                }

                if (next == null)
                {
                    _running--;
                }
                else
                {
                    _waiting.Remove(next);
                }

                idle = _running == 0;
            }

            if (next != null)
            {
                // Started where it was asked for, so its completion is raised there too.
                next.Context.Post(state => next.Start(), null);
            }
            else if (idle)
            {
                EventHandler handler = Idle;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Takes the owner's waiting requests out of the queue; each completes as cancelled.
        /// </summary>
        internal void Cancel(object owner)
        {
            List<NetworkRequest> cancelled;
            lock (_sync)
            {
                cancelled = _waiting.FindAll(request => request.Owner == owner);
                _waiting.RemoveAll(request => request.Owner == owner);
            }

            foreach (NetworkRequest request in cancelled)
            {
                request.Context.Post(state => request.Cancel(), null);
            }
        }
    }

    /// <summary>
    /// One request as the manager queues it: Start runs it, Cancel completes it unstarted.
    /// </summary>
    internal sealed class NetworkRequest
    {
        internal NetworkRequest(object owner, NetworkPriority priority, Action start, Action cancel)
        {
            Owner = owner;
            Priority = priority;
            Start = start;
            Cancel = cancel;
            // With no context of the caller's, the default one starts the request on the pool.
            Context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        internal object Owner { get; private set; }
        internal NetworkPriority Priority { get; private set; }
        internal Action Start { get; private set; }
        internal Action Cancel { get; private set; }
        internal SynchronizationContext Context { get; private set; }
    }
}
