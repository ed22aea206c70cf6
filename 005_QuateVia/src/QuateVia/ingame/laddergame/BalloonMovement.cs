/*
 * Makes a balloon follow its target's height with smoothing while it sways sideways and turns
 * slightly, all around its starting pose.
 */
using UnityEngine;
namespace QuateVia.ingame.laddergame
{
    public class BalloonMovement : MonoBehaviour
    {
        public Transform followTarget;
        public float trackingSpeed = 0.5f;
        public float swayDistance = 0.1f;
        public float swaySpeed = 1f;
        public float yawDistance = 1;
        public float yawSpeed = 1;
        private Vector3 targetDistance;
        private Transform _transform;
        private Vector3 origPosition;
        private float velocity = 0.0f;
        private float swayTimer;
        private Vector3 origForward;
        private Vector3 origRight;
        private float yawCounter;

        private void Start()
        {
            _transform = transform;
            // Only the y part of this offset is used later, to keep the balloon at its starting
            // height difference from the target.
            targetDistance = _transform.position - followTarget.position;
            origPosition = _transform.position;
            // Random starting phases keep several balloons from swaying and turning in step.
            swayTimer = Random.value;
            yawCounter = Random.value;
            origForward = _transform.forward;
            origRight = _transform.right;
        }


        // Update is called once per frame
        private void Update()
        {
            // SmoothDamp eases toward the target height over roughly trackingSpeed seconds. x and
            // z stay at their starting values except for the cosine sway of up to swayDistance.
            float yPos = Mathf.SmoothDamp(_transform.position.y, followTarget.position.y + targetDistance.y, ref velocity, trackingSpeed);
            swayTimer += swaySpeed * Time.deltaTime;
            float sway = Mathf.Cos(swayTimer) * swayDistance;
            _transform.position = new Vector3(origPosition.x + sway, yPos, origPosition.z);

            yawCounter += Time.deltaTime * 1.1f * yawSpeed;
            Vector3 lookPos = _transform.position + origForward;
            // The look point swings left and right of straight ahead by up to 0.275 × yawDistance,
            // about a 15-degree turn at yawDistance 1, since origForward is a unit vector.
            lookPos += Mathf.Cos(yawCounter) * 0.275f * origRight * yawDistance;
            _transform.LookAt(lookPos, _transform.up);
        }
    }

}
