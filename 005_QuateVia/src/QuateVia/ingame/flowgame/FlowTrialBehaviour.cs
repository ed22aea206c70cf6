/*
 * Listens to the worm's state changes. When a bite lands, it restores the camera speed, judges the
 * eaten item, plays a bubble or murky burst at it and disables the trial item. When the worm
 * returns to NORMAL, it clears the eaten target.
 */
using UnityEngine;

namespace QuateVia.ingame.flowgame
{
    public class FlowTrialBehaviour : BaseTrialBehaviour {
        private FlowGame m_flowGameModule;

        [Header("FlowTrialBehaviour")]
        public GameObject murkyCloudBurstPrefab;
        public GameObject bubbleBurstPrefab;
        public Worm worm;
        public GameObject avatar;

        public bool wasCorrect {
            get;
            private set;
        }

        protected override void Awake() {
            // Set before base.Awake so the base setup already sees this delay.
            defaultTrialDelay = 0.5f;
            base.Awake();

            m_flowGameModule = baseModule as FlowGame;

            worm.stateHandler += HandleWormMovementFinishing;
        }

        private void HandleWormMovementFinishing(Worm worm, Worm.WormState stateFrom, Worm.WormState stateTo) {
            // only worm
            if (this.worm != worm) {
                return;
            }

            if (stateFrom == Worm.WormState.EATING && stateTo == Worm.WormState.EATEN) {
                m_flowGameModule.cameraSpeed = FlowGame.DEFAULT_CAMERA_SPEED;
                
                BaseTrialObject eatingTarget = worm.EatingTarget;
                if (eatingTarget == null) {
                    return;
                }

                // Without wrong-trial feedback, every item counts as correct, the same rule
                // FlowGame uses.
                wasCorrect = eatingTarget.Item.isTarget || !feedback.HasWrongTrialFeedback;

                var burstPrefab = Instantiate(wasCorrect ? bubbleBurstPrefab : murkyCloudBurstPrefab);
                // Positioned while inactive so the burst appears at the eaten item rather than at
                // the prefab's position.
                burstPrefab.SetActive(false);
                burstPrefab.transform.position = eatingTarget.transform.position;
                burstPrefab.SetActive(true);
                var burst = burstPrefab.GetComponent<ParticleSystem>();
                burst.Play();
                // The destroy delay uses only the constant start lifetime from the particle
                // system's main module.
                Destroy(burstPrefab, burst.main.startLifetime.constant);

                baseModule.itemBehaviour.DisableTrialItem(eatingTarget, 0.25f, 0f);
            } else if (stateFrom == Worm.WormState.EATEN && stateTo == Worm.WormState.IDLE) {
                worm.EatingTarget = null;
            }
        }
    }
}
