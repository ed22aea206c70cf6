/*
 * Keeps a shadow object under a target and tilts it to match the ground below. A full terrain
 * placement, sampled from five units above the target, runs at start and again once the target has
 * moved more than updateThreshold or turned more than 10 degrees since the last placement. Between
 * placements only the height follows the target, reusing the last measured gap.
 */
using UnityEngine;

namespace QuateVia.adventuremap {
public class AlignedBlobShadow : MonoBehaviour {
    [SerializeField] private Transform target = null;
    [SerializeField] private LayerMask terrainLayer = 0;
    [SerializeField] private float terrainOffset = 0.1f;
    [SerializeField] private float normalSampleArea = 0.5f;
    [SerializeField, Tooltip("Update the shadow orientation after this much movement")] private float updateThreshold = 0.1f;

    private Vector3 lastOrientPos;
    private float lastOrientAngle;
    float lastHeightDiff;


    void Start() {
        transform.position = target.position;
        UpdateShadowOrientation(target.position, target.rotation.eulerAngles.y);
    }

    private void LateUpdate() {
        var pos = target.position;
        var posDif = pos - lastOrientPos;
        var angle = target.rotation.eulerAngles.y;
        // Distances are compared squared. With updateThreshold 0.1, any move over 0.1 units (0.01
        // squared) triggers a full re-placement.
        if (posDif.sqrMagnitude > updateThreshold * updateThreshold || Mathf.Abs(lastOrientAngle - angle) > 10) {
            UpdateShadowOrientation(pos, angle);
        } else {
            // simple height update
            transform.position = new Vector3(pos.x, pos.y - lastHeightDiff, pos.z);
        }
    }


    void UpdateShadowOrientation(Vector3 targetPos, float currentAngle) {
        lastOrientAngle = currentAngle;
        
        Vector3 terrainPos;
        Vector3 terrainNormal;
        int sampleCount;
        if (PlaceOnTerrain.GetTerrainPlacement(targetPos + new Vector3(0, 5f, 0), out terrainPos, out terrainNormal, out sampleCount, terrainLayer.value, normalSampleArea)) {
            terrainPos += terrainNormal * terrainOffset;
            transform.forward = terrainNormal;
        } else {
            // When no terrain is found, the previous gap below the target is kept and the
            // orientation is left unchanged.
            terrainPos = new Vector3(targetPos.x, targetPos.y - lastHeightDiff, targetPos.z);
        }

        transform.position = terrainPos;
        lastOrientPos = terrainPos;
        // Stored so the cheap height update in LateUpdate keeps the same vertical offset.
        lastHeightDiff = targetPos.y - terrainPos.y;
    }
}
}
