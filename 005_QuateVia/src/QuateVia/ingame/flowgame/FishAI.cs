/*
 * Steers one fish of a school in 2D. Each fish alternates between trailing the leader at its own
 * fixed offset and roaming to random points in the school's preferred area. It turns toward its
 * target with a lerped angle and moves forward each frame. Speed, turn rate and a sine wobble vary
 * per fish so the school does not move in lockstep, and the shared settings come from a parent
 * FishSchool.
 */
using UnityEngine;

namespace QuateVia.ingame.flowgame
{
    public class FishAI : MonoBehaviour
    {
        public Transform leader;  //Target will be directly on top of this leader
        public Transform myGraphics;

        Transform myTransform;
        float myRandom;

        float sineMovement;
        Vector3 targetPos;
        float targetTimer;

        FishSchool school;
        Vector3 placeInSchool;  //Actual target will be target + placeInSchool

        float followLeaderTimer;
        bool followLeader;

        void Start()
        {
            school = GetComponentInParent<FishSchool>();
            myTransform = transform;
            // This value scales both move and turn speed by 0.8 to 1.2. sineMovement is an integer
            // phase from 0 to 99 because the int overload is used.
            myRandom = Random.Range(0.8f, 1.2f); //Fish speed + turn speed
            sineMovement = Random.Range(0, 100);

            // followLeaderTimer starts at zero, so the first Update flips this choice at once.
            if (Random.value < 0.5f)
            {
                followLeader = true;
            }

            float scale = Random.Range(school.scaleMin, school.scaleMax);
            myTransform.localScale = new Vector3(scale, scale, scale);
            // The offset from the leader reuses the scale range times 20. With the default range,
            // each axis lands between 0.08 and 0.12.
            placeInSchool = new Vector3(Random.Range(school.scaleMin, school.scaleMax) * 20,
                    Random.Range(school.scaleMin, school.scaleMax) * 20, 0);

            GenerateNewTargetPosition();
            myTransform.rotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
            myTransform.position = targetPos;
        }

        void GenerateNewTargetPosition()
        {
            targetPos = school.transform.position + new Vector3(Random.Range(school.myPreferredXMin, school.myPreferredXMax),
                Random.Range(school.myPreferredYMin, school.myPreferredYMax), 0f);
            targetTimer = Random.Range(5f, 10f);
        }

        void Update()
        {
            followLeaderTimer -= Time.deltaTime;
            if (followLeaderTimer < 0)
            {
                followLeader = !followLeader;

                // The int Random.Range excludes its top value, so a fish follows for 3 or 4 s and
                // roams for 10 to 24 s.
                if (followLeader)
                {
                    followLeaderTimer = Random.Range(3, 5);
                }
                else
                {
                    GenerateNewTargetPosition();
                    followLeaderTimer = Random.Range(10, 25);
                }
            }



            float turnSpeed = school.turnSpeed * myRandom * Time.deltaTime * (Mathf.Sin(Time.time * 1f + sineMovement) * 0.2f + 1);

            if (leader != null && followLeader)
            {
                targetPos = leader.position + placeInSchool;
            }

            Vector3 currentPosition = myTransform.position;

            // diff points from the target to the fish. The heading therefore faces away from the
            // target, and the subtraction below moves the fish toward it.
            Vector3 diff = (currentPosition - targetPos);
            diff.z = 0f;

            if (leader == null || (followLeader == false))
            {
                targetTimer -= Time.deltaTime;
                // While roaming, a new point is chosen on arrival or after 5 to 10 s.
                if (diff.sqrMagnitude < 0.05f || targetTimer < 0)
                {
                    //new target
                    GenerateNewTargetPosition();
                }
            }

            float degree = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg + Mathf.Sin(Time.time * 1.8f + sineMovement) * 30;
            float rotation = Mathf.LerpAngle(myTransform.rotation.eulerAngles.z, degree, turnSpeed);
            myTransform.rotation = Quaternion.AngleAxis(rotation, Vector3.forward);

            // The graphics child switches between two fixed orientations depending on the heading.
            if (rotation < 90 || rotation > 270)
            {
                Quaternion rot = myGraphics.localRotation;
                rot.eulerAngles = new Vector3(0, 180, 0);
                myGraphics.localRotation = rot;
            }
            else
            {
                Quaternion rot = myGraphics.localRotation;
                rot.eulerAngles = new Vector3(180, 180, 0);
                myGraphics.localRotation = rot;
            }

            // The sine term varies speed between 0.6 and 1.4 times the base.
            float speed = myRandom * school.moveSpeed * (Mathf.Sin(Time.time * 1f + sineMovement) * 0.4f + 1) * Time.deltaTime;
            myTransform.position -= new Vector3(Mathf.Cos(rotation * Mathf.Deg2Rad) * speed,
                Mathf.Sin(rotation * Mathf.Deg2Rad) * speed, 0);
        }
    }
}
