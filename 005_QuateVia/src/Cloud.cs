/*
 * Places a sprite cloud around the rendering camera with a random scale, alpha, facing and height.
 * Each frame it drifts the cloud sideways, and once the cloud leaves the view it wraps to the
 * opposite side at a new height. Positions are logical units relative to the camera, and the view
 * is taken to span ±1 plus half the cloud's logical width. MinCloudY and MaxCloudY must be set
 * before InitCloud, because InitCloud draws the first height from them.
 */
using QuateVia.game;
using QuateVia.ingame;

using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Cloud : MonoBehaviour {
    private SpriteRenderer _renderer;
    private Camera renderingCamera;

    public float MinCloudY {
        get { return minCloudY; }
        set { minCloudY = Mathf.Clamp01(value); }
    } // 0 ... 1

    public float MaxCloudY {
        get { return maxCloudY; }
        set { maxCloudY = Mathf.Clamp01(value); }
    } // 0 ... 1

    public float Speed { get; set; }

    private float minCloudY;
    private float maxCloudY = 1;

    private float logWidth;

    public void InitCloud(CloudSystem.WindDirection windDirection, float speedMul) {
        _renderer = GetComponent<SpriteRenderer>();
        renderingCamera = gameObject.RenderingCameras()[0];

        float scale = Random.Range(0.5f, 1f);
        transform.localScale = transform.localScale * scale;

        // Half the logical width serves as a margin, so the cloud is wholly outside ±1 before it
        // wraps.
        logWidth = gameObject.GetLogicalWidth() * 0.5f;

        float randAlpha = Random.Range(0.9f, 1f);
        Color color = _renderer.color;
        color.a *= randAlpha;
        _renderer.color = color;

        // Smaller clouds drift slower, since speed is scaled by the same random factor as size.
        Speed = Random.Range(0.01f, 0.05f) * scale;

        switch (windDirection) {
            case CloudSystem.WindDirection.Left:
                Speed = -Speed;
                break;
            case CloudSystem.WindDirection.Right:
                break;
            // Mixed, and Random if it is passed in unresolved, gives each cloud its own random
            // direction.
            default:
                Speed = Speed * (RandRange.RandBool() ? -1f : 1f);
                break;
        }

        Speed *= speedMul;

        gameObject.transform.eulerAngles = new Vector3(0, RandRange.RandBool() ? 180 : 0, 0);

        var cameraPosition = renderingCamera.transform.position;
        gameObject.SetLogicalPosition(cameraPosition.x + Random.Range(-1f - logWidth, 1f + logWidth),
                cameraPosition.y + RandomYPos());

        gameObject.SetObjectLayer(ObjectLayer.LAYER_BACKGROUND);
    }

    private float RandomYPos() {
        // Gives offsets from 1 − 2·min down to 1 − 2·max. E.g. min 0.2 and max 0.6 give an offset
        // between 0.6 and −0.2 relative to the camera, so a level of 0 is the top.
        return 1 - MinCloudY * 2 - Random.value * (MaxCloudY - MinCloudY) * 2;
    }

    private void Update() {
        var cameraPosition = renderingCamera.transform.position;
        float minX = cameraPosition.x;
        float maxY = cameraPosition.y;
        float boundary = 1 + logWidth;

        gameObject.SetLogicalPositionX(gameObject.GetLogicalPositionX() + Speed * Time.deltaTime);

        // A cloud that leaves past the left edge re-enters at the right, and the other way round,
        // each time at a new random height. The margin 1 + logWidth matches the spawn range.
        if (gameObject.GetLogicalPositionX() < minX - boundary) {
            gameObject.SetLogicalPositionX(minX + 1 + logWidth);
            gameObject.SetLogicalPositionY(maxY + RandomYPos());
        } else if (gameObject.GetLogicalPositionX() > minX + boundary) {
            gameObject.SetLogicalPositionX(minX - 1 - logWidth);
            gameObject.SetLogicalPositionY(maxY + RandomYPos());
        }
    }
}
