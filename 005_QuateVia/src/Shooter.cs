/*
 * Launches projectiles from a shooting point kept in local space toward random spots in
 * rectangular target or miss areas. Shoot(bool) orders the chosen areas by distance, picks one at
 * random, Shoot(area) draws a point inside it, and ShootTowards spawns the projectile and hands
 * the flight to its BaseProjectile. ShootingAngle separately solves the launch angle needed to
 * reach a point at a given speed.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using QuateVia.adaptation;

public class Shooter : MonoBehaviour {
    public bool directFire;
    public bool rotateProjectile = true;
    public GameObject projectile;
    public float shootingVelocity = 12f;

    [SerializeField]
    private AnimationCurve trajectory;

    [SerializeField]
    private bool adjustForElevation;

    [Header("Projectile trajectory")]

    [SerializeField]
    private float projectileFlightDuration = 2f;

    [SerializeField]
    private float trajectoryHeightMultiplier = 1f;

    [Header("Areas")]
    [SerializeField]
    public ShootingArea[] targetAreas;

    [SerializeField]
    public ShootingArea[] missAreas;

    /// <summary>
    /// Stored relative to this transform so the shooting point moves and turns with the shooter;
    /// the property converts to and from world space.
    /// </summary>
    public Vector3 relativeShootingPoint = new Vector3(0, 0, -3);
    public Vector3 ShootingPoint
    {
        get { return transform.TransformPoint(relativeShootingPoint); }
        set { relativeShootingPoint = transform.InverseTransformPoint(value);}
    }

    public GameObject Shoot(bool miss) {

        ShootingArea[] shootingAreas = (miss ? missAreas : targetAreas);
        if (shootingAreas.Length > 0)
        {
            // sort areas in ascending order of distance
            var areaList = new LinkedList<ShootingArea>();

            // add first element
            areaList.AddFirst(shootingAreas[0]);
            // Insertion sort into the linked list, nearest first. An area that is not nearer than
            // any listed one is appended, so ties go after existing entries. Distances 5, 3, 7
            // give [5], then [3, 5], then [3, 5, 7].
            for (int i = 1; i < shootingAreas.Length; i++)
            {
                ShootingArea area = shootingAreas[i];
                float d1 = Vector3.Distance(ShootingPoint, area.Center);
                for (var sa = areaList.First; sa != null; sa = sa.Next)
                {
                    float d2 = Vector3.Distance(ShootingPoint, sa.Value.Center);
                    if (d1 < d2)
                    {
                        areaList.AddBefore(sa, area);
                        break;
                    }
                    else if (sa.Next == null)
                    {
                        // Appending makes sa the new last node, so the loop's next step reaches
                        // null and ends.
                        sa = areaList.AddAfter(sa, area);
                    }
                }
            }

            // pick a random area, narrowing down to nearer areas on failure
            GameObject ret = null;
            int maxAttempts = shootingAreas.Length;
            while (ret == null && maxAttempts > 0)
            {
                // The drawn value is both the list index of the area to try and the bound for the
                // next draw, so a retry draws from a range no wider than before. The loop stops
                // once a projectile exists or the bound reaches zero.
                maxAttempts = RandRange.RandInt(0, maxAttempts);
                ret = Shoot(GetNodeAt(areaList, maxAttempts).Value);
            }

            return ret;

        }
        else
        {
            Debug.LogWarning(name + " in " + transform.root.name + " is unable to shoot since the target areas are too far away");
            return null;
        }

    }

    /// <summary>
    /// A position past the end of the list, or an empty list, yields null.
    /// </summary>
    public static LinkedListNode<T> GetNodeAt<T>(LinkedList<T> list, int position)
    {
        var node = list.First;
        for (int i = 0; i < position && node != null; ++i)
        {
            node = node.Next;
        }
        return node;
    }

    public GameObject Shoot(ShootingArea area)
    {
        Vector3 target = area.RandomPosition();

        return Shoot(target);
    }

    public GameObject Shoot(Vector3 targetPos)
    {
        GameObject ret = null;
        if(projectile != null)
        {
            var dir = ShootingPoint - targetPos;
            Vector3 dirN = dir.normalized;

            ret = this.ShootTowards(dirN, targetPos);
        }

        return ret;
    }

    public GameObject ShootTowards(Vector3 direction, Vector3 targetPos)
    {
        GameObject instance = Instantiate(projectile); // Create the projectile

        // Set position and use correct rotation for given projectile starting position
        instance.transform.position = ShootingPoint;
        if (rotateProjectile)
        {
            instance.transform.forward = direction;
        }

        BaseProjectile baseProjectile = instance.GetComponent<BaseProjectile>();
        if (baseProjectile == null)
        {
            Debug.LogWarning("Didn't find BaseProjectile based component!");
        }
        else
        {
            baseProjectile.ShootProjectile(ShootingPoint, targetPos, projectileFlightDuration, trajectory, trajectoryHeightMultiplier, adjustForElevation);
        }

        return instance;
    }

    [System.Serializable]
    public class ShootingArea
    {
        public float z;
        public Rect area;
        public Quaternion rotation;

        public Vector3 Center {
            set { area.center = new Vector2(value.x, value.y); z = value.z; }
            get { return new Vector3(area.center.x, area.center.y, z); }
        }

        /// <summary>
        /// Converts a centre and size into the rect's corner-based form: centre (2, 1, 5) with
        /// width 4 and height 2 gives a rect at (0, 0) sized 4 by 2, with z 5.
        /// </summary>
        private void Initialize(Vector3 center, float width, float height, Quaternion rotation) {
            area = new Rect(
                center.x - width * 0.5f,
                center.y - height * 0.5f,
                width,
                height
            );

            this.rotation = rotation;
            z = center.z;
        }

        public ShootingArea() {
            Initialize(Vector3.zero, 1f, 1f, Quaternion.identity);
        }

        public ShootingArea(Vector3 center, float width, float height) {
            Initialize(center, width, height, Quaternion.identity);
        }

        public ShootingArea(Vector3 center, float width, float height, Quaternion rotation) {
            Initialize(center, width, height, rotation);
        }

        public ShootingArea(ShootingArea other) {
            Initialize(other.Center, other.area.width, other.area.height, other.rotation);
        }

        /// <summary>
        /// Picks an offset within half the width and half the height of the centre, turns it by the
        /// area's rotation so tilted areas are sampled in their own plane, and adds it to Center.
        /// </summary>
        public Vector3 RandomPosition() {
            float randW = RandRange.RandFloat(-0.5f * area.width, 0.5f * area.width);
            float randH = RandRange.RandFloat(-0.5f * area.height, 0.5f * area.height);
            if (randW == 0 && randH == 0)
            {
                return Center;
            }
            else
            {
                return rotation * new Vector3(randW, randH, 0) + Center;
            }
        }
    }

    /// <summary>
    /// Reduces the two points to a horizontal distance, measured at the height of from, and a
    /// height difference.
    /// </summary>
    public static float ShootingAngle(Vector3 from, Vector3 to, float velocity, bool useDirectAngle = false)
    {
        return ShootingAngle(
            Vector3.Distance(new Vector3(to.x, from.y, to.z), from),
            to.y - from.y,
            velocity,
            useDirectAngle
        );
    }

    /// <summary>
    /// Solves the ballistic launch angle for a target hDiff away horizontally and vDiff above, with
    /// g taken from Physics.gravity: atan((v² ± √(v⁴ − g(g·h² + 2·vDiff·v²))) / (g·h)). The result
    /// is in radians. A negative discriminant means the speed cannot reach the target, and negative
    /// infinity is returned.
    /// </summary>
    public static float ShootingAngle(float hDiff, float vDiff, float velocity, bool useDirectAngle = false)
    {
        float ret1 = float.NegativeInfinity;
        float ret2 = float.NegativeInfinity;

        float x = vDiff;
        float z = hDiff;
        float v = velocity;
        float v2 = v * v;
        float g = Physics.gravity.magnitude;

        float gz = g * z;
        float gz2 = gz * z;
        float xv2 = x * v2;

        float dr = v2 * v2 - g * (gz2 + 2 * xv2);

        if (dr >= 0)
        {
            ret1 = Mathf.Atan((v2 + Mathf.Sqrt(dr)) / gz);
            ret2 = Mathf.Atan((v2 - Mathf.Sqrt(dr)) / gz);

            // The lower of the two angles is the flatter, direct shot and the higher one is the
            // lob. With v 10, h 10, vDiff 0 and g 9.81 they are about 0.69 and 0.88 radians (39°
            // and 51°).
            if (useDirectAngle)
            {
                return Mathf.Min(ret1, ret2);
            } else
            {
                return Mathf.Max(ret1, ret2);
            }


        }
        return float.NegativeInfinity;
    }


}
