/*
 * Eases a ground piece toward a target set by MoveGround. Whenever its x falls below
 * resetTreshold, it jumps right by twice its x scale. The stored start and target move by the same
 * amount, so an ongoing move carries on unbroken.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class ScriptGround : MonoBehaviour
    {
        Vector3 movingTo;
        Vector3 movingFrom;
        float movementStarted;
        float movementDuration;

        public float resetTreshold = -3.5f;


        // Update is called once per frame
        void Update()
        {
            if (movementStarted + movementDuration > Time.time)
            {
                float targetX = Mathf.SmoothStep(movingFrom.x, movingTo.x, (Time.time - movementStarted) / movementDuration);
                float targetY = Mathf.SmoothStep(movingFrom.y, movingTo.y, (Time.time - movementStarted) / movementDuration);

                transform.position = new Vector3(targetX, targetY, transform.position.z);
            }

            if(transform.position.x < resetTreshold)
            {
                // Example: an x scale of 5 gives a jump of 10, so x -4 becomes 6.
                float width = transform.localScale.x * 2;

                transform.position += Vector3.right * width;
                movingTo += Vector3.right * width;
                movingFrom += Vector3.right * width;
            }
        }

        public void MoveGround(Vector3 target, float duration)
        {
            movementStarted = Time.time;
            movementDuration = duration;
            movingTo = target;
            movingFrom = transform.position;
        }

        /// <summary>
        /// Returns the move target, not the current position.
        /// </summary>
        public Vector3 GetPosition()
        {
            return movingTo;
        }
    }
}
