/*
 * Keeps a trace point's size, radius and traced flag, and eases its scale toward a target chosen
 * by Traced: the original scale when the point is traced, near zero otherwise. It has no Update of
 * its own, so the game calls AnimatePoint each frame while the component is enabled.
 */
using UnityEngine;

namespace QuateVia.ingame.lettertracing {
    // Simple animated point
    public class TracePoint : MonoBehaviour {
        public float animTime = 0.1f;

        public float OrigScale { get; set; }
        public float TargetScale { get; set; }

        public float Radius { get; set; }

        private bool _traced;

        public bool Traced {
            get => _traced;
            set {
                _traced = value;
                TargetScale = _traced ? OrigScale : 0.0001f;
            }
        }
        
        private Renderer rend;
        private float vel = 0;

        private void Awake() {
            rend = GetComponent<Renderer>();
        }

        public void Hide() {
            Traced = false;
            transform.localScale = Vector3.zero;
            rend.enabled = false;
            enabled = false;
        }

        internal void AnimatePoint() {
            var t = transform;
            var curr = t.localScale.x;

            // animTime is the SmoothDamp smoothing time, and vel carries the damping velocity
            // between calls.
            curr = Mathf.SmoothDamp(curr, TargetScale, ref vel, animTime);

            t.localScale = new Vector3(curr, curr, curr);

            // The renderer turns off below 0.001, so a shrinking point vanishes before it reaches
            // its near-zero target.
            rend.enabled = curr > 0.001f;
        }
    }
}
