/*
 * Reusable asset of camera orbit values that MapCameraVolume copies into MapCamera on entry. Each
 * override flag decides whether its value is applied and later restored, and the target offset is
 * left alone unless overrideTargetOffset is set.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    [CreateAssetMenu(menuName = "Adventure Map/Map Camera Params")]
    public class MapCameraParams : ScriptableObject
    {
        public float orbitDistance;
        public float orbitAngleHorizontal;
        public float orbitAngleVertical;

        [Space]
        public bool overrideTargetOffset = false;
        public Vector3 targetOffset;

        public bool overrideDistance = true;

        [Space]
        public bool overrideHorizontalAngle = true;    //In situations where the player can change the camera angle, one needs to be able to not override the old one

        [Space]
        public bool overrideVerticalAngle = true;    //In situations where the player can change the camera angle, one needs to be able to not override the old one
    }
}
