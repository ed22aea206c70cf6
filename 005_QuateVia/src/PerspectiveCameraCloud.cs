/*
 * Moves a cloud sprite sideways across a perspective camera's view and places it by viewport
 * coordinates at the depth of its parent. InitCloud stores the settings and places the cloud
 * anywhere across the view. Once the cloud has moved for more than 2 seconds and is no longer
 * visible, Init runs again with startFromEdge: it draws a new size, alpha, speed and height and
 * puts the cloud just outside the edge it will move in from.
 */

using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class PerspectiveCameraCloud : MonoBehaviour {
    private Camera renderingCamera;

    public float Speed { get; set; }

    public float MinCloudY {
        get { return minCloudY; }
        set { minCloudY = Mathf.Clamp01(value); }
    } // 0 ... 1

    public float MaxCloudY {
        get { return maxCloudY; }
        set { maxCloudY = Mathf.Clamp01(value); }
    } // 0 ... 1

    private float minCloudY;

    private float maxCloudY = 1;

    private SpriteRenderer r;
    private float movedTime;

    private float speedMul;
    private CloudSystem.WindDirection windDirection;
    private float cloudSize;
    private float verticalOffset;
    private float? baseAlpha;

    private float RandomYPos() {
        // Viewport height: 0 is the bottom of the view and 1 the top.
        return Random.Range(MinCloudY, MaxCloudY);
    }

    public void InitCloud(CloudSystem.WindDirection windDirection, float speedMul, float cloudSize, float verticalOffset = 0) {
        this.windDirection = windDirection;
        this.speedMul = speedMul;
        this.cloudSize = cloudSize;
        this.verticalOffset = verticalOffset;
        Init(false);
    }

    private void Init(bool startFromEdge) {
        float scale = Random.Range(0.75f, 1f);
        // Scale is set outright rather than multiplied, so repeated Init calls do not compound it.
        transform.localScale = Vector3.one * scale * cloudSize;

        float randAlpha = Random.Range(0.9f, 1f);
        r = GetComponent<SpriteRenderer>();
        Color color = r.color;
        if (!baseAlpha.HasValue) baseAlpha = color.a;
        color.a = baseAlpha.Value * randAlpha;
        r.color = color;

        Speed = Random.Range(0.01f, 0.05f) * scale;

        switch (windDirection) {
            case CloudSystem.WindDirection.Left:
                Speed = -Speed;
                break;
            case CloudSystem.WindDirection.Right:
                break;
            default:
                Speed = Speed * (RandRange.RandBool() ? -1f : 1f);
                break;
        }

        Speed *= speedMul;

        gameObject.transform.eulerAngles = new Vector3(0, RandRange.RandBool() ? 180 : 0, 0);

        renderingCamera = gameObject.RenderingCameras()[0];

        // Depth from the camera to the parent along Z, so that ViewportToWorldPoint lands on the
        // parent's plane.
        var cameraDistanceAlongZ = transform.parent.position.z - renderingCamera.transform.position.z;

        float randX;


        // A cloud moving left enters at the right edge (viewport x 1), and a cloud moving right
        // enters at the left edge (0).
        if (startFromEdge) {
            if (Speed < 0) {
                randX = 1f;
            }
            else {
                randX = 0f;
            }
        }
        else {
            randX = Random.Range(0, 1f);
        }

        float randY = RandomYPos();
        var start = renderingCamera.ViewportToWorldPoint(new Vector3(randX, randY, cameraDistanceAlongZ));

        if (startFromEdge) {
            // Shifts the cloud by half its rendered width, so it starts just outside the view
            // instead of half inside it.
            float sizeX = r.bounds.size.x * 0.5f;

            if (Speed < 0) {
                start = start + new Vector3(sizeX, 0, 0);
            }
            else {
                start = start - new Vector3(sizeX, 0, 0);
            }
        }

        start.y = start.y + verticalOffset;

        transform.position = start;
        movedTime = 0f;
    }

    private void Update() {
        movedTime += Time.deltaTime;
        transform.position = transform.position + new Vector3(Speed * Time.deltaTime, 0, 0);

        // The 2 second wait keeps a freshly placed cloud that is not yet visible from being reset
        // before it can drift into view.
        if (!r.isVisible && movedTime > 2f) {
            Init(true);
        }
    }
}
