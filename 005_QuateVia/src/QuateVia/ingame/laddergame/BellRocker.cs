/*
 * Rocks an object about its z axis like a bell. Awake wraps the object in a new parent at its
 * position, and each frame Update accelerates the angle back toward zero.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
    public class BellRocker : MonoBehaviour
    {

        private GameObject wrapper;
        public float angleAcceleration = 180f;
        public float angleSpeed;
        private readonly float initAngle = 0f;
        private readonly float initSpeed = -90f;

        public void Start()
        {
            transform.eulerAngles = new Vector3(0f, 0f, initAngle);
            angleSpeed = initSpeed;
        }

        private void Awake()
        {
            wrapper = new GameObject("BellRocker");
            wrapper.transform.position = gameObject.transform.position;
            gameObject.transform.parent = wrapper.transform;
            gameObject.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            // DeltaAngle maps eulerAngles.z from the 0–360 range to −180–180 so its sign shows
            // which side the bell is on; for example, 350 becomes −10.
            float angle = Mathf.DeltaAngle(0f, transform.eulerAngles.z);
            // A constant pull toward zero: starting at 0 with −90 degrees/s and 180 degrees/s²,
            // the swing reaches about −22.5 degrees (90² / (2 × 180)) before turning back.
            angleSpeed += ((angle > 0f ? -1 : 1) * angleAcceleration * Time.deltaTime);
            transform.eulerAngles = new Vector3(0f, 0f, angle + angleSpeed * Time.deltaTime);
        }
    }
}
