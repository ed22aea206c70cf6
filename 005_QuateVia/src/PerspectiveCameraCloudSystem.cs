/*
 * Spawns numberOfClouds PerspectiveCameraCloud children with sprites in round-robin order, the
 * shared level range and the size, speed and vertical offset settings. The level range is set
 * before InitCloud because the first placement reads it. A Random wind becomes a single Left or
 * Right for all clouds, while Mixed is left for each cloud to pick. Nothing spawns without a
 * prefab and sprites.
 */
using System;

using UnityEngine;

public class PerspectiveCameraCloudSystem : MonoBehaviour {
    public GameObject cloudPrefab;

    public int numberOfClouds = 7;

    public Sprite[] cloudSprites;
    public float cloudSpeedMul = 1f;
    public float cloudSize = 1f;

    public CloudSystem.WindDirection windDirection;

    [Range(0, 1)]
    public float cloudLevelMin;

    [Range(0, 1)]
    public float cloudLevelMax = 1;

    public float cloudVerticalOffset;

    private void Start() {
        if (cloudPrefab != null && cloudSprites != null && cloudSprites.Length != 0) {
            CloudSystem.WindDirection wind = windDirection;
            if (wind == CloudSystem.WindDirection.Random) {
                wind = RandRange.RandBool() ? CloudSystem.WindDirection.Left : CloudSystem.WindDirection.Right;
            }
            for (int i = 0; i < numberOfClouds; i++) {
                GameObject cloud = Instantiate(cloudPrefab);
                // Parenting must come before InitCloud, which reads the parent's Z to get the
                // depth.
                cloud.transform.parent = transform;
                var tmp = cloud.GetComponent<PerspectiveCameraCloud>();
                tmp.MinCloudY = cloudLevelMin;
                tmp.MaxCloudY = cloudLevelMax;
                cloud.GetComponent<SpriteRenderer>().sprite = cloudSprites[i % cloudSprites.Length];
                tmp.InitCloud(wind, cloudSpeedMul, cloudSize, cloudVerticalOffset);
            }
        }
    }
}
