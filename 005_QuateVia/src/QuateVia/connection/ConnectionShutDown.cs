/*
 * Tracks server connections and stops them when this object is destroyed, in three passes. All
 * queues are shut first, then every connection is waited on, then each is shut down, so no queue
 * accepts new calls while another connection drains.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace QuateVia.connection
{
    public class ConnectionShutDown : MonoBehaviour
    {
        /// <summary>
        /// Weak references, so registering a connection does not keep it alive; collected
        /// connections are skipped.
        /// </summary>
        List<WeakReference> connections;

        void Start()
        {
            // Keeps this object across scene loads, so scene changes do not trigger the shutdown.
            DontDestroyOnLoad(this);
        }

        public void RegisterConnection(GraphoServerConnection connection)
        {
            if (connections == null)
            {
                connections = new List<WeakReference>();
            }
            connections.Add(new WeakReference(connection));
        }

        void OnDestroy()
        {
            if (connections != null)
            {
                foreach (WeakReference anc in connections)
                {
                    if (anc != null && anc.IsAlive && anc.Target != null)
                    {
                        ((GraphoServerConnection)anc.Target).ShutDownQueue();
                    }
                }
                foreach (WeakReference anc in connections)
                {
                    if (anc != null && anc.IsAlive && anc.Target != null)
                    {
                        ((GraphoServerConnection)anc.Target).WaitUntilAllCallsFinish();
                    }
                }
                foreach (WeakReference anc in connections)
                {
                    if (anc != null && anc.IsAlive && anc.Target != null)
                    {
                        ((GraphoServerConnection)anc.Target).ShutDown();
                    }
                }
                connections.Clear();
            }
        }
    }
}
