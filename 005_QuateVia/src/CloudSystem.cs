/*
 * Spawns numberOfClouds Cloud children, assigns sprites round-robin and passes on the shared level
 * range, speed multiplier and wind. A Random wind is resolved once to Left or Right, so every
 * cloud drifts the same way, while Mixed is left to each cloud. Nothing is spawned without a
 * prefab and at least one sprite.
 */
using System;

using UnityEngine;

public class CloudSystem : MonoBehaviour {
    public enum WindDirection {
        Mixed, Random, Left, Right
    }

    public GameObject cloudPrefab;

    public int numberOfClouds = 7;

    public Sprite[] cloudSprites;

    [Range(0, 1)]
    public float cloudLevelMin;
    [Range(0, 1)]
    public float cloudLevelMax = 1;
    public float cloudSpeedMul = 1f;

    public WindDirection windDirection;

    private void Start() {
        if (cloudPrefab != null && cloudSprites != null && cloudSprites.Length != 0) {
            WindDirection wind = windDirection;
            if (wind == WindDirection.Random) {
                wind = RandRange.RandBool() ? WindDirection.Left : WindDirection.Right;
            }
            for (int i = 0; i < numberOfClouds; i++) {
                GameObject cloud = Instantiate(cloudPrefab);
                cloud.transform.parent = transform;
                var tmp = cloud.GetComponent<Cloud>();
                tmp.MinCloudY = cloudLevelMin;
                tmp.MaxCloudY = cloudLevelMax;
                // E.g. 7 clouds and 3 sprites use sprites 0, 1, 2, 0, 1, 2, 0.
                cloud.GetComponent<SpriteRenderer>().sprite = cloudSprites[i % cloudSprites.Length];
                tmp.InitCloud(wind, cloudSpeedMul);
            }
        }
    }
}
