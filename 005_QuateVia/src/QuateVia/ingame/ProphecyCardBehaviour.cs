/*
 * A trial card that spawns a wisp when used and counts it down trial by trial. Use spawns the wisp
 * at the mouse or at the prefab's position and gives it durationInTrials active stars. Each ended
 * trial resets its target and removes one star, and expiry tells the wisp to expire and drops the
 * reference.
 */
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame
{
    public class ProphecyCardBehaviour : ExpiringTrialCardBehaviour
    {
        private const string WISP_FROM_CARD_NAME = "WispFromCard";

        public GameObject wispPrefab;

        private GameObject wisp;

        private bool cardUsed = false;

        protected override bool CardUsed
        {
            get { return cardUsed; }
        }

        public override bool Use()
        {
            var result = CanUse();
            if (result)
            {
                // Use the prefab from the GameModule if available. Otherwise use the configured one
                if (gameModule.wispPrefab)
                {
                    wispPrefab = gameModule.wispPrefab;
                }

                Camera camera = Camera.main;

                // Aquire world coordinates suitable for casting the wisp
                if (camera.orthographic)
                {
                    // Mouse position on the near clip plane; z is set to 0 when spawning.
                    var worldMousePosition = camera.MouseToWorldPoint(camera.nearClipPlane);
                    wisp = Instantiate(wispPrefab, new Vector3(worldMousePosition.x, worldMousePosition.y, 0), Quaternion.identity);
                }
                else
                {
                    // Perspective cameras: spawn at the prefab's own position
                    wisp = Instantiate(wispPrefab);
                }

                wisp.name = WISP_FROM_CARD_NAME;
                wisp.GetComponent<Wisp>().ActiveStars = durationInTrials;
                // Once set, CardUsed reports true for the rest of this card's life.
                cardUsed = true;
            }
            return result;
        }

        protected override void OnExpire()
        {
            wisp.GetComponent<Wisp>().Expire();
            wisp = null;
            base.OnExpire();
        }

        protected override void OnTrialEnded(out bool reduceDurationOnTrial)
        {
            var wispScript = wisp.GetComponent<Wisp>();
            wispScript.ResetTarget();
            // One star is removed per ended trial; e.g. durationInTrials 3 leaves 2 after the
            // first.
            wispScript.ActiveStars = wispScript.ActiveStars - 1;
            base.OnTrialEnded(out reduceDurationOnTrial);
        }
    }
}
