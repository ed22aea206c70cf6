/*
 * Animates one answer flower and its child named Bee. The bee cycles through beeAnimation sprites,
 * wanders close to the flower in a self-restarting coroutine, and can fly off with BeeEscape. The
 * flower bobs by a small cosine offset and eases to positions given to MoveFlower, always keeping
 * the depth read in Start. Update does nothing while Time.timeScale is zero or less.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class ScriptFlower : MonoBehaviour
    {
        public Sprite[] beeAnimation;

        public float beeAnimationSpeed = 1.0f;
        public float flowerMoveMul = 0.00003f;

        GameObject bee;

        Vector3 movingTo;
        Vector3 movingFrom;
        float movementStarted;
        float movementDuration;

        int animationIndex;
        float timeSinceLastFrame;

        Vector3 floatingOffset;
        float floatingIntervalX;
        float floatingIntervalY;

        bool beeMoving;
        Vector3 beeMovingTo;
        Vector3 beeMovingFrom;
        float beeMovementStarted;
        float beeMovementDuration;

        float flowerZ;
        float beeZ;
        SpriteRenderer beeSpriteRenderer;

        void Start()
        {
            // Starting at one full interval means the first sprite swap comes after
            // beeAnimationSpeed seconds.
            timeSinceLastFrame = beeAnimationSpeed;
            // Random frequencies per flower keep the flowers from bobbing in step.
            floatingIntervalX = Random.Range(0f, 5.0f);
            floatingIntervalY = Random.Range(0f, 5.0f);

            bee = transform.Find("Bee").gameObject;
            beeSpriteRenderer = bee.GetComponent<SpriteRenderer>();

            flowerZ = transform.position.z;
            beeZ = bee.transform.localPosition.z;

            StartBeeMovement();
        }

        void Update()
        {
            //Freeze stuff when the game is frozen
            if(Time.timeScale <= 0)
            {
                return;
            }

            timeSinceLastFrame -= Time.deltaTime;
            if(timeSinceLastFrame < 0 && bee != null) 
            {
                // The index wraps, so with 4 sprites, frame 3 moves back to 0. beeAnimation must
                // hold at least one sprite.
                animationIndex++;

                timeSinceLastFrame = beeAnimationSpeed;

                if (animationIndex >= beeAnimation.Length)
                    animationIndex = 0;

                beeSpriteRenderer.sprite = beeAnimation[animationIndex];
            }

            // Each axis of the offset lies within plus or minus flowerMoveMul.
            floatingOffset = new Vector3(flowerMoveMul * Mathf.Cos(Time.time * floatingIntervalX), flowerMoveMul * Mathf.Cos(Time.time * floatingIntervalY), 0);

            // Progress is (now - start) / duration, running from 0 to 1, and SmoothStep eases it.
            // With duration 2 and 1 s elapsed, the flower sits halfway. Outside a move, the offset
            // is added to the current position each frame.
            if(movementStarted + movementDuration > Time.time)
            {
                float targetX = Mathf.SmoothStep(movingFrom.x, movingTo.x, (Time.time - movementStarted) / movementDuration);
                float targetY = Mathf.SmoothStep(movingFrom.y, movingTo.y, (Time.time - movementStarted) / movementDuration);

                transform.position = new Vector3(targetX + floatingOffset.x, targetY + floatingOffset.y, flowerZ);
            }
            else
            {
                transform.position += floatingOffset;
            }

            // The bee is placed in the flower's local space, so it travels with the flower. It
            // moves only while beeMoving is set and its own move window is open.
            if(bee != null && beeMoving && (beeMovementStarted + beeMovementDuration) > Time.time)
            {
                float targetX = Mathf.SmoothStep(beeMovingFrom.x, beeMovingTo.x, (Time.time - beeMovementStarted) / beeMovementDuration);
                float targetY = Mathf.SmoothStep(beeMovingFrom.y, beeMovingTo.y, (Time.time - beeMovementStarted) / beeMovementDuration);

                bee.transform.localPosition = new Vector3(targetX + floatingOffset.x, targetY + floatingOffset.y, beeZ);
            }
        }

        public void MoveFlower(Vector3 target, float duration)
        {
            movementStarted = Time.time;
            movementDuration = duration;
            movingTo = target;
            movingFrom = transform.position;
        }

        /// <summary>
        /// The coroutine is started and stopped by name because StopCoroutine(string) only stops
        /// coroutines started with that string.
        /// </summary>
        public void StartBeeMovement()
        {
            beeMoving = true;
            StartCoroutine("BeeMovement");
        }

        public void StopBeeMovement()
        {
            beeMoving = false;
            StopCoroutine("BeeMovement");
        }

        /// <summary>
        /// The target lies 10 units from the flower center, up and to the right, and the bee turns
        /// to face the way it flies. The wander coroutine is not restarted.
        /// </summary>
        public void BeeEscape()
        {
            beeMoving = true;

            beeMovementStarted = Time.time;
            beeMovementDuration = Random.Range(2f, 4f);

            Vector3 direction = new Vector3(Random.Range(0f, 1f), Random.Range(0.5f, 1f), 0);

            beeMovingTo = direction.normalized * 10f;
            beeMovingFrom = bee.transform.localPosition;
            if (beeMovingFrom.x < beeMovingTo.x)
            {
                bee.transform.rotation = Quaternion.Euler(0, 180, 0);
            }
            else
            {
                bee.transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }

        /// <summary>
        /// Picks a point 0.25 units from the flower center and waits the travel time plus 2 to 5 s
        /// of rest. It then starts a new copy of itself, looping until StopBeeMovement.
        /// </summary>
        IEnumerator BeeMovement()
        {
            if (bee == null)
                yield break;
            beeMovementStarted = Time.time;
            beeMovementDuration = Random.Range(1f, 3f);

            Vector3 direction = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);

            beeMovingTo = direction.normalized * 0.25f;
            beeMovingFrom = bee.transform.localPosition;
            if (beeMovingFrom.x < beeMovingTo.x)
            {
                bee.transform.rotation = Quaternion.Euler(0, 180, 0);
            }
            else
            {
                bee.transform.rotation = Quaternion.Euler(0, 0, 0);
            }

            yield return new WaitForSeconds(beeMovementDuration + Random.Range(2f, 5f));

            StartCoroutine("BeeMovement");
        }
    }
}
