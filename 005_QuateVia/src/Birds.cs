/*
 * Spawns a flock of Bird children at random spots in a rectangle and steers them every fixed step.
 * Birds adds up, for each bird, a pull toward every other bird and toward a point that sweeps
 * around the rectangle on sine curves, and the pull is stronger when the birds are closer. It
 * hands the sum to Bird, which caps the length of the acceleration and then advances speed and
 * local position. Birds with odd indices are mirrored by a 180° yaw.
 */
using UnityEngine;

public class Bird : MonoBehaviour {
    public Vector3 acceleration;
    public Vector3 speed;

    GameObject _gameObject;
    Transform myTransform;

    public void Awake() {
        myTransform = gameObject.transform;
        _gameObject = gameObject;
        _gameObject.name = "Bird";
    }

    public void SetSpeed(float speedX, float speedY) {
        speed = new Vector3(speedX, speedY, 0);
    }

    public void SetAcceleration(float accX, float accY) {
        acceleration = new Vector3(accX, accY, 0);
    }

    public void Move(float deltaTime) {
        // Caps the acceleration's length at 0.033 and keeps its direction; comparing squared
        // lengths avoids a square root. E.g. (0.03, 0.03) has length ≈0.042 and becomes ≈(0.0233,
        // 0.0233).
        float MAX_ACCELERATION = 0.033f;
        if (acceleration.sqrMagnitude > MAX_ACCELERATION * MAX_ACCELERATION) {
            acceleration = acceleration.normalized * MAX_ACCELERATION;
        }
        // Speed is updated first, so the new speed already moves the bird in this step.
        speed += acceleration * deltaTime;
        myTransform.localPosition += speed * deltaTime;
    }

    public float GetAccelerationY() {
        return acceleration.y;
    }

    public float GetAccelerationX() {
        return acceleration.x;
    }

    public float GetSpeedX() {
        return speed.x;
    }

    public float GetSpeedY() {
        return speed.y;
    }

    internal float GetPositionX() {
        return myTransform.localPosition.x;
    }

    internal float GetPositionY() {
        return myTransform.localPosition.y;
    }

    internal void SetPosition(float x, float y) {
        myTransform.localPosition = new Vector3(x, y, 0);
    }
}

public class Birds : MonoBehaviour {
    public GameObject birdPrefab;
    public int birdCount = 3;

    /// <summary>
    /// Rect(x, y, width, height) with a negative height: x runs from -1 to 0 and y from -1.7 (yMin)
    /// to -1 (yMax), so the centre is (-0.5, -1.35).
    /// </summary>
    public Rect birdArea = new Rect(-1, -1, 1, -0.7f);

    private Bird[] birds;

    public void Start() {
        birds = new Bird[birdCount];
        for (int i = 0; i < birdCount; i++) {
            GameObject bird = Instantiate(birdPrefab);
            gameObject.AddChild(bird);

            bird.transform.localPosition = new Vector3(
                    RandRange.RandFloat(birdArea.xMin, birdArea.xMax),
                    RandRange.RandFloat(birdArea.yMax, birdArea.yMin),
                    0);

            bird.layer = gameObject.layer;

            birds[i] = bird.GetComponent<Bird>();

            // Every bird with an odd index is turned 180° about Y so that it faces the other way.
            if ((i & 1) == 1) {
                bird.transform.eulerAngles = new Vector3(0, 180, 0);
            }
        }
    }

    private void FixedUpdate() {
        UpdateBirds(Time.fixedDeltaTime);
    }

    private void UpdateBirds(float deltaTime) {
        // The attracting point swings around the rect centre by up to half the width and half the
        // height on each axis, with periods of about 42 s and 63 s (2π/0.15 and 2π/0.1).
        Vector2 cameraMovingPosition = birdArea.center + new Vector2(0.5f * birdArea.width * Mathf.Sin(Time.time * 0.15f), 0.5f * birdArea.height * Mathf.Sin(Time.time * 0.1f + 10));

        for (int i = 0; i < birds.Length; i++) {
            Bird item = birds[i];

            float accX = 0;
            float accY = 0;

            for (int j = 0; j < birds.Length; j++) {
                float deltaX, deltaY;
                // The i == j slot is used for the pull toward the moving point instead of the bird
                // itself.
                if (i == j) {
                    deltaX = item.GetPositionX() - cameraMovingPosition.x;
                    deltaY = item.GetPositionY() - cameraMovingPosition.y;
                } else {
                    deltaX = item.GetPositionX() - birds[j].GetPositionX();
                    deltaY = item.GetPositionY() - birds[j].GetPositionY();
                }

                float distanceSqr = deltaX * deltaX + deltaY * deltaY;
                // Each term equals 0.01·(other − self)/d², a pull toward the other point of size
                // 0.01/d. E.g. at distance 0.1 it is 0.1, which Move then caps to 0.033.
                accX -= 0.01f / distanceSqr * deltaX;
                accY -= 0.01f / distanceSqr * deltaY;
            }

            item.SetAcceleration(accX, accY);
            item.Move(deltaTime);
        }
    }
}
