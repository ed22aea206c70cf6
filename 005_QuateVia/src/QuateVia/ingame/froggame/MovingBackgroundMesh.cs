/*
 * Slides a parent holding side-by-side background tiles to the left in eased steps. Whenever it
 * has moved a full tile width from where it began, it shifts back by one width, so the tiles keep
 * covering the view.
 */
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class MovingBackgroundMesh : MonoBehaviour {
        float origX;
        float startX, targetX;
        float movementDuration;
        float timer;

        Transform _transform;
        float width;

        // Use this for initialization
        void Start() {
            _transform = transform;
            origX = _transform.position.x;
            width = GetComponentInChildren<Renderer>().bounds.size.x;
            // Children after the first are laid out one tile width apart from the first child's
            // local x. The width is taken from the first renderer found.
            startX = _transform.GetChild(0).localPosition.x;

            for (int i = 1; i < _transform.childCount; i++)
            {
                Transform child = _transform.GetChild(i);
                Vector3 pos = child.localPosition;
                child.localPosition = new Vector3(startX + i * width, pos.y, pos.z);
            }
        }

        void Update()
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                float pos;
                if(timer <= 0)
                {
                    timer = 0;
                    pos = targetX;
                }
                else
                {
                    pos = Mathf.SmoothStep(startX, targetX, 1 - timer / movementDuration);
                }

                // Example: origX 0, width 10 and an eased position of -10.5 becomes -0.5.
                if ((origX - pos) >= width)
                {
                    pos += width;
                }

                Vector3 newPosition = _transform.position;
                newPosition.x = pos;
                _transform.position = newPosition;
            }
        }

        public void MoveGround(float x, float duration)
        {
            movementDuration = duration;
            timer = movementDuration;
            startX = _transform.position.x;
            // x is counted in tile widths, so MoveGround(1, d) moves one tile to the left.
            targetX = _transform.position.x - x * width;
        }
    }
}
