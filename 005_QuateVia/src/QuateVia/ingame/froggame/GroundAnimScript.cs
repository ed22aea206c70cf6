/*
 * Scrolls a renderer's texture sideways by easing mainTextureOffset.x over a set time. MoveGround
 * starts the move and Update advances it each frame.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class GroundAnimScript : MonoBehaviour
    {
        float startX;
        float targetX;
        float movementDuration;
        float timer; 

        Material material;

        void Start()
        {
            material = GetComponent<Renderer>().material;
        }

        // Update is called once per frame
        void Update()
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                float pos;
                if (timer <= 0)
                {
                    timer = 0;
                    pos = targetX;
                }
                else
                {
                    pos = Mathf.SmoothStep(startX, targetX, 1 - timer / movementDuration);
                }

                material.mainTextureOffset = new Vector2(pos, 0);
            }
        }

        public void MoveGround(float x, float duration)
        {
            movementDuration = duration;
            timer = movementDuration;
            // The start offset is wrapped by the texture scale to keep it small, and x is divided
            // by that scale. Example: scale 2 and offset 5.3 with MoveGround(1, d) gives start 1.3
            // and target 1.8.
            startX = material.mainTextureOffset.x % material.mainTextureScale.x;
            targetX = startX + x / material.mainTextureScale.x;
        }
    }
}
