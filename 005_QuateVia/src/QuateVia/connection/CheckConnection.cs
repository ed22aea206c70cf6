/*
 * Keeps a cached internet-reachability flag current by polling once a second from a single
 * component on the persistent game object, until the game exits.
 */
using System.Collections;
using UnityEngine;
using QuateVia;

namespace QuateVia.connection
{
    /// <summary>
    /// Periodically ensure that we have outside world connection
    /// </summary>
    class CheckConnection : MonoBehaviour
    {
        bool internetReachable = true;
        static CheckConnection connectionChecker;

        private void Start()
        {
            // One WaitForSeconds object is reused for every loop iteration.
            waitFor = new WaitForSeconds(1.0f);
            StartCoroutine(verifyConnection());
        }

        WaitForSeconds waitFor;
        private IEnumerator verifyConnection()
        {
            while (!Game.Exited)
            {
                internetReachable = Ekapeli.EkapeliInstance.InternetReachable();
                yield return waitFor;
            }
        }

        internal static bool InternetReachable
        {
            get
            {
                // Until Init has run, reachability is reported as true.
                return connectionChecker == null ? true : connectionChecker.internetReachable;
            }
        }

        internal static void Init()
        {
            if (connectionChecker == null)
            {
                // The null check keeps repeated Init calls from adding a second polling component.
                connectionChecker = Game.PersistentObject.AddComponent<CheckConnection>();
            }
        }
    }
}
