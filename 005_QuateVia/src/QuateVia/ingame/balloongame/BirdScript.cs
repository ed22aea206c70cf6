/*
 * Drives one bird sprite. While Flying it alternates flight targets left and right of an idle
 * point, flaps through frames and bobs, and from Start it chirps at random intervals. Dash flies
 * it onto a balloon through Interpolation, reports the direction it had before the dash to a
 * listener, then either resumes flying or does a dazed bounce. WrongAnswerAnimation sets a dazed
 * state that Update turns into spinning and then blinking flips. Update does facing and dazed work
 * only while cinematicRunning is false; it starts true until SetCinematicState or
 * CinematicStateChange clears it. EndDash and LeeroyJenkins are scripted moves, and EndDash stops
 * all coroutines, chirping included.
 */
using System.Collections;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.balloongame {
  public class BirdScript : MonoBehaviour {
    /// <summary>
    /// Receives the balloon dashed at and the bird's flight direction measured before the dash
    /// began, with z zeroed.
    /// </summary>
    public delegate void DashListener(GameObject target, Vector2 direction);

    public float minTimeBeforeChirp = 1f;

    public float maxTimeBeforeChirp = 3f;

    public AudioClip[] chirps;

    public float dashTime = 1f;

    public bool constantFacingUpdate = false;

    public Sprite[] birdAnimation;

    public Sprite birdDash;

    public float birdRotationSpeed = 1f;

    public float dazedAfterWrong = 1f;

    /// <summary>
    /// Each flight leg lasts a random time between flyTimeInDirectionMin and this value.
    /// </summary>
    public float flyTimeInDirectionMax = 2f;

    public float flyTimeInDirectionMin = 2f;

    /// <summary>
    /// Vertical offsets for new flight targets are picked between flightBoundMinY and this value,
    /// measured from the idle position.
    /// </summary>
    public float flightBoundMaxY = 0.9f;

    public float flightBoundMinY = 0.7f;

    /// <summary>
    /// Horizontal offset from the idle position; after the first leg, targets alternate between
    /// plus and minus this.
    /// </summary>
    public float flightBoundX = 1f;

    public float yMotionRange = 0.1f;

    public float yMotionInterval = 0.2f;

    public float animationSpeed = 0.2f;

    public float blinkRate = 0.4f;

    public float dazedBounceDistance = 0.3f;
    [SerializeField] private GameObject exclamationPrefab;

    private bool cinematicRunning = true;

    private float timeSinceLastTurn;
    private float dazedTimeLeft;
    private Vector3 targetPosition;
    private bool wrongAnswerAnimationOn;
    private int animationIndex = 0;
    /// <summary>
    /// Overwritten with animationSpeed in Awake.
    /// </summary>
    private float timeToChangeFrame = 0.25f;

    private bool dashing;
    public GameObject face;
    /// <summary>
    /// Starts at 0, so the first leg targets straight above the idle point; after that it swaps
    /// sides each leg.
    /// </summary>
    private float targetX;
    private SpriteRenderer spriteRenderer;
    private bool flipped = false;
    private bool flying = false;

    /// <summary>
    /// Centre of the flight pattern; each dash destination becomes the new centre.
    /// </summary>
    private Vector3 birdIdlePosition;

    public bool Dashing {
      get { return dashing; }
    }

    /// <summary>
    /// Setting true restores the face and the first wing frame that a dash replaced; setting false
    /// only stops target picking and bobbing.
    /// </summary>
    public bool Flying {
      get { return flying; }
      set {
        if (value) {
          flying = value;
          face.SetActive(true);
          spriteRenderer.sprite = birdAnimation[0];
        } else {
          flying = false;
        }
      }
    }

    /// <summary>
    /// Parents without keeping the world position, so the prefab's local transform applies. It then
    /// lifts the mark by half its vertical extent and sets its local z to -0.5.
    /// </summary>
    private void ShowExclamationMark() {
      var exlamationMark = Instantiate(exclamationPrefab);
      exlamationMark.transform.SetParent(transform, false);
      var bounds = exlamationMark.GetBounds();
      exlamationMark.transform.localPosition = new Vector3(0f, bounds.extents.y * 0.5f, -0.5f);
    }

    private float timeToFly;

    private void Start() {
      StartCoroutine(BirdChirping());
    }

    private void Awake() {
      timeToChangeFrame = animationSpeed;
      birdIdlePosition = transform.position;
      targetPosition = birdIdlePosition + new Vector3(flightBoundX, Random.Range(flightBoundMinY, flightBoundMaxY));

      // Needs a child named Sprite with a SpriteRenderer; keeping the body on that child lets
      // LateUpdate bob it without moving the root.
      spriteRenderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();
      Color color = Color.white;
      float luminance = 0;

      // Rejection sampling: random colours are retried until luminance, a weighted sum with the
      // Rec. 709 weights, lies between 0.3 and 0.9. Pure blue (0,0,1) gives 0.0722 and is retried,
      // while mid grey 0.5 gives 0.5 and is kept.
      do {
        float r = Random.value;
        float g = Random.value;
        float b = Random.value;
        luminance = 0.2126f * r + 0.7152f * g + 0.0722f * b;
        color = new Color(r, g, b);
      } while (luminance < 0.3 || luminance > 0.9);

      spriteRenderer.color = color;
    }

    private void Update() {
      if (flying) {
        timeToFly -= Time.deltaTime;
        // When the leg timer runs out, a new target is picked at the current targetX and a random
        // height. The bird glides there with SmoothStep over the new leg time, then targetX
        // changes side. With flightBoundX 1 the x offsets run 0, 1, -1, 1 and so on.
        if (timeToFly < 0) {
          Vector3 newTargetPosition = birdIdlePosition + new Vector3(
                                          targetX,
                                          Random.Range(flightBoundMinY, flightBoundMaxY));
          targetPosition = newTargetPosition;
          timeToFly = Random.Range(flyTimeInDirectionMin, flyTimeInDirectionMax);
          GetComponent<Interpolation>().SmoothStep(
            newTargetPosition,
            timeToFly);

          if (targetX > 0) {
            targetX = -flightBoundX;
          } else {
            targetX = flightBoundX;
          }
        }
      }

      if (!cinematicRunning) {
        if (wrongAnswerAnimationOn) {
          timeSinceLastTurn -= Time.deltaTime;
          dazedTimeLeft -= Time.deltaTime;


          // Dazed phase: the bird spins during the first half of dazedAfterWrong, then flips its
          // facing every blinkRate seconds for the rest.
          if (dazedTimeLeft > dazedAfterWrong / 2) {
            transform.Rotate(Vector3.forward, birdRotationSpeed * Time.deltaTime); // Bird spins continuously
          } else if (timeSinceLastTurn < 0f) {
            timeSinceLastTurn = blinkRate;
            SetFlipped(!flipped);
          }
        } else if (!dashing) {
          // Bird faces the direction it will go
          if (transform.position.x < targetPosition.x) {
            // Flipped means the target lies to the right.
            SetFlipped(true);
          } else {
            SetFlipped(false);
          }
        }
      }

      // Frames stop while dashing because the dash sprite is shown instead.
      if (!dashing) {
        FlightAnimation();
      }

      if (constantFacingUpdate) {
        SetFlipped(transform.position.x <= targetPosition.x);
      }
    }

    private void OnDrawGizmosSelected() {
      Gizmos.DrawSphere(targetPosition, 0.05f);
    }

    /// <summary>
    /// Rotates only when the value changes, so the rotation stays in step with flipped and a
    /// repeated call does nothing.
    /// </summary>
    public void SetFlipped(bool value) {
      if (value != flipped) {
        flipped = value;
        transform.Rotate(new Vector3(0, 180, 0));
      }
    }

    private void FlightAnimation() {
      if (timeToChangeFrame < 0) {
        timeToChangeFrame = animationSpeed;
        // Pre-increment, so the first swap shows frame 1; the modulo wraps the index round the
        // array.
        spriteRenderer.sprite = birdAnimation[++animationIndex % birdAnimation.Length];
      }

      timeToChangeFrame -= Time.deltaTime;
    }

    /// <summary>
    /// Disables Interpolation so it cannot fight the GoKitLite tween, and sets cinematicRunning so
    /// Update leaves facing alone. After duration it restores the face. It faces flipped when
    /// birdFacingEnd is zero or positive.
    /// </summary>
    public IEnumerator EndDash(Vector3 position, float duration, int birdFacingEnd = -1) {
      flying = false;
      StopAllCoroutines();
      face.SetActive(false);
      dashing = true;
      cinematicRunning = true;
      spriteRenderer.sprite = birdDash;
      GetComponent<Interpolation>().enabled = false;
      GoKitLite.instance.positionTo(transform, duration, position).setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);
      yield return new WaitForSeconds(duration);
      dashing = false;
      face.SetActive(true);
      if (birdFacingEnd >= 0) {
        SetFlipped(true);
      } else {
        SetFlipped(false);
      }
    }

    public void Dash(GameObject balloon, bool correct,
                     DashListener listener, float delay = 0f) {
      // Stops target picking first, so a flight leg cannot retarget Interpolation during the dash.
      this.Flying = false;
      StartCoroutine(DashRoutine(balloon, correct, listener, delay));
    }

    private IEnumerator DashRoutine(GameObject balloon, bool correct,
                                    DashListener dashDoneListener, float delay) {
      if (balloon == null) {
        yield break;
      }

      // Taken from the old flight target before the dash overwrites targetPosition.
      Vector3 direction = this.targetPosition - transform.position;
      direction.z = 0;
      yield return StartCoroutine(DashRoutine(() => balloon.transform.position, delay));
      // Checked again because the balloon can be destroyed during the dash; Unity's overloaded
      // null comparison catches that.
      if (balloon == null) {
        yield break;
      }
      if (dashDoneListener != null) {
        dashDoneListener(balloon, direction);
      }
      if (correct) {
        this.Flying = true;
      } else {
        // Start bounce
        face.SetActive(true);


        // Clears the bob offset that LateUpdate accumulated on the sprite child.
        transform.Find("Sprite").localPosition = Vector3.zero;
        // The bounce target lies up to dazedBounceDistance away, to either side but only upwards,
        // and is reached over the first half of the dazed time.
        GetComponent<Interpolation>().SmoothStep(transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(0f, 1f)) * dazedBounceDistance, dazedAfterWrong / 2);

        // Wait until wrong answer animation finishes.
        yield return new WaitForSeconds(dazedAfterWrong / 2);
        ResetRotation();


        yield return new WaitForSeconds(dazedAfterWrong / 2);
        this.Flying = true;
        // Clears the flag WrongAnswerAnimation may have set.
        wrongAnswerAnimationOn = false;
      }
    }

    /// <summary>
    /// Reads the target through positionReader only after the delay, so a moving balloon is hit
    /// where it is at that moment. The destination becomes the new idle centre, and z stays at the
    /// bird's own depth.
    /// </summary>
    private IEnumerator DashRoutine(System.Func<Vector3> positionReader, float delay) {
      if (delay > 0f) {
        yield return new WaitForSeconds(delay);
      }
      face.SetActive(false);
      spriteRenderer.sprite = birdDash;
      targetPosition = positionReader();
      targetPosition.z = transform.position.z;
      birdIdlePosition = targetPosition;
      dashing = true;
      GetComponent<Interpolation>().SmoothStep(targetPosition, dashTime);
      yield return new WaitForSeconds(dashTime);
      face.SetActive(true);
      dashing = false;
    }

    public IEnumerator WrongAnswerAnimation() {
      // Lerping to its own position holds the bird in place for the dazed time, while Update does
      // the spinning and flips.
      GetComponent<Interpolation>().Lerp(transform.position, dazedAfterWrong);
      dazedTimeLeft = dazedAfterWrong;
      wrongAnswerAnimationOn = true;
      spriteRenderer.sprite = birdAnimation[0];
      yield return new WaitForSeconds(dazedAfterWrong);
      ResetRotation();
      wrongAnswerAnimationOn = false;
    }

    private void ResetRotation() {
      // Clears the spin but keeps the facing: 180 degrees about Y when flipped.
      transform.rotation = Quaternion.Euler(new Vector3(0, flipped ? 180 : 0, 0));
    }

    public void CinematicStateChange() {
      cinematicRunning = !cinematicRunning;
    }

    public void SetCinematicState(bool running) {
      cinematicRunning = running;
    }

    private IEnumerator BirdChirping() {
      // Runs until StopAllCoroutines, for example from EndDash.
      while (true) {
        ChirpOnce();

        float sleepingTime = Random.Range(minTimeBeforeChirp, maxTimeBeforeChirp);
        yield return new WaitForSeconds(sleepingTime);
      }
    }

    internal void ChirpOnce() {
      int index = Random.Range(0, chirps.Length);
      // Skips the chirp while SoundEngine is playing anything, so chirps never overlap other
      // sound. The chirps array must not be empty.
      if (!SoundEngine.Instance.IsPlaying()) {
        SoundEngine.Instance.Play(chirps[index], 0.25f);
      }
    }

    public IEnumerator LeeroyJenkins() {
      Interpolation moving = GetComponent<Interpolation>();
      // Target is viewport point (0.3, 0.6), converted to world space at the bird's depth from the camera.
      Vector3 screenCenter = Camera.main.ViewportToWorldPoint(new Vector3(0.3f, 0.6f, Vector3.Dot(transform.position - Camera.main.transform.position, Camera.main.transform.forward)));
      yield return StartCoroutine(DashRoutine(() => screenCenter, 0.5f));
      constantFacingUpdate = false;
      // After the dash the bird turns round, stops flying and disables Interpolation so it hangs
      // still, then resumes two seconds later.
      SetFlipped(!this.flipped);
      this.Flying = false;
      moving.enabled = false;
      yield return new WaitForSeconds(0.5f);
      ChirpOnce();
      ShowExclamationMark();
      yield return new WaitForSeconds(1.5f);
      this.Flying = true;
      moving.enabled = true;
    }


    private void LateUpdate() {
      float speed = 15f;
      // Each frame adds sin(15t) × 0.15 × deltaTime to the sprite's position. Summed over frames
      // this is a bob of about 0.01 units with a period near 0.42 s.
      float dist = 0.15f * Time.deltaTime;
      if (flying) {
        spriteRenderer.transform.position += Vector3.up * Mathf.Sin(Time.time * speed) * dist;
      }
    }
  }
}
