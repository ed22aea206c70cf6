/*
 * Runs the star constellation minigame: a pattern is loaded from the binary assets through the
 * factory, points that sit too close together are thinned out, and each ShootNextStar call sends a
 * star to a random free position. When the last star lands, one line is drawn per chain of points
 * and faded in by tweening LineAlpha. All stars then explode, the lines fade out and a new random
 * pattern is chosen. AnimationFinishedObservers is told when no star is still flying, or after a
 * burst once the last star is gone. Awake must run before PatternId or Progress are set, because
 * both rely on the objects it creates.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using QuateVia.sound;
using Prime31.GoKitLite;

namespace QuateVia.ingame.stargame {

    /* observer is required to block other animation until the shooting star is completely */
    public delegate void AnimationFinishedHandler();

    public class StarPattern : MonoBehaviour {

        /* params that control the pattern visibility */
        private const float PATTERN_VISIBLE_DURATION = 5f;
        /// <summary>
        /// Measured in the pattern's local units, because the filter works on the stored positions
        /// before TransformPoint maps them into the scene.
        /// </summary>
        private static readonly float PATTERN_POINT_DISTANCE = 0.1f;
        /* Sounds played for animation "burst" and "pattern complete" */
        public AudioClip starBurstSound;
        public AudioClip patternCompleteSound;
        /* prefab for shooting star */
        public GameObject shootingStarPrefab;
        /* line prefab. This should be disabled and serves as instancing template only*/
        [SerializeField]
        private GameObject lineModel;
        /* Factory: Contains basic pattern data */
        private StarPatternPointFactory factory;

        /* dictionary of positions and stars created */
        private Dictionary<Vector2, ShootingStar> stars;
        /* possible positions in pattern */
        private List<Vector2> starPositions;
        /* Pattern we currently show */
        private StarPatternPoints pattern;
        /* Prevent names in inspector and assign to pattern data */
        /* Content: binary data embedded as assets*/
        public List<TextAsset> starPatterns;
        /* Alpha value for all created lines */
        private float _lineAlpha;
        /* Internal field for Progress */
        private int globalProgress;
        /* All created lines are lines in this container */
        private List<LineRenderer> lines = new List<LineRenderer>();
        /* container for object hierarchy*/
        private GameObject starContainer;
        /* Tween id to get rid of alpha tween on game exit (the animation pushes the scene off screen) */
        private int patternLineAlphaTweenId = -1;
        /* The camera capture the Stars via a render texture to post-process them */
        public Camera starLineCamera;
        /* Internal indicator if we started the complete animation */
        private bool endingAnimationRunning;

        /* observers */
        public event AnimationFinishedHandler AnimationFinishedObservers;

        /* Propety for the pattern ID. We use the asset file names as ID */
        public string PatternId {
            get {
                if (pattern != null) {
                    return pattern.Name;
                }
                return "";
            }

            set {
                StarPatternPoints pat = null;
                /* try to assign pattern */
                if (!string.IsNullOrEmpty(value)) {
                    try {
                        // An unknown name makes the factory throw an ArgumentException. The catch
                        // drops the saved progress and lets a random pattern be used instead.
                        pat = factory.GetByAssetName(value);
                    } catch (Exception exc) {
                        Debug.LogException(exc);
                        Debug.LogError("Resetting pattern progress.");
                        Progress = 0;
                    }
                }
                /* on null, choose random pattern */
                if (pat == null) {
                    pat = factory.GetRandom();
                }
                pattern = pat;
                // The filtered positions replace the old ones, and UpdateProgress then adds or
                // removes stars until their count fits the new pattern.
                starPositions = FilterOutNearPoints(pattern, PATTERN_POINT_DISTANCE);
                UpdateProgress();
            }

        }

        /* Number of stars we created */
        public int Progress {
            get {
                if (stars != null) {
                    return stars.Count;
                } else {
                    return 0;
                }
            }
            // Does nothing before Awake has made the stars dictionary. The value is kept as a
            // running total and wrapped by the pattern size, so setting 17 on a 12-position
            // pattern places 5 stars and Progress then reads back 5.
            set {
                if (stars != null) {
                    globalProgress = value;
                    UpdateProgress();
                }
            }
        }

        /* Number of stars we still can create */
        public int StarsLeft {
            get {
                if (stars == null || starPositions == null) {
                    return 0;
                }
                // Counts only free positions of the filtered list, not raw pattern points.
                return starPositions.Count - stars.Count;
            }
        }

        /* returns true if we have all stars */
        public bool IsComplete {
            get {
                if (stars == null || starPositions == null) {
                    return false;
                }
                // Before a pattern is set both collections are empty, so this reports true and
                // CreateStar returns null.
                return stars.Count == starPositions.Count;
            }
        }

        /* Returns true if one of the stars animates */
        public bool IsAnimating {
            get {
                if (stars != null) {
                    foreach (var item in stars.Values) {
                        if (item.IsAnimating) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /* alpha value for all lines */
        public float LineAlpha {
            get {
                return _lineAlpha;
            }

            // The tweens set this property by the name "LineAlpha", so renaming it stops the
            // fade-in and fade-out. Every line gets white at the new alpha on both ends.
            set {
                _lineAlpha = value;
                Color newColor = new Color(1, 1, 1, _lineAlpha);
                foreach (var line in lines) {
                    line.startColor = line.endColor = newColor;
                }
            }
        }

        /* Construct for unity */
        void Awake() {
            // Builds the factory from the inspector list and starts with no stars. lineModel must
            // be assigned because it is hidden here at once and is only enabled briefly while
            // copies are made.
            factory = new StarPatternPointFactory(starPatterns);
            starPositions = new List<Vector2>();
            stars = new Dictionary<Vector2, ShootingStar>();
            starContainer = new GameObject("Stars");
            starContainer.transform.parent = this.transform;
            lineModel.SetActive(false);
        }

        /* Clean up tweens on destroy */
        void OnDestroy() {
            /* stop pattern line animation, sometimes it might run but we want to be safe */
            if (GoKitLite.HasInstance && GoKitLite.instance.isTweenActive(patternLineAlphaTweenId)) {
                // The id stays -1 until a completion animation starts. Checking HasInstance first
                // means teardown never calls the tween manager when no instance exists.
                GoKitLite.instance.stopTween(patternLineAlphaTweenId, false);
            }
        }
        /* Filter will remove superflous points from the pattern so the player
        doesnt have to colect all the points. Superflous is defined as a point
        with a distance to another point that is smaller then the distance parameter.
        The algorithm will try to preserve (and distribute) points that are far away.
        Inspired by: https://stackoverflow.com/questions/5452704/programmatically-removing-points-which-are-either-too-close-or-too-far-from-one
        */
        private static List<Vector2> FilterOutNearPoints(StarPatternPoints pattern, float distance) {
            /* Dictionary of every pattern and its close other patterns (<$pattern, list<..>>) */
            var points = new Dictionary<Vector2, List<Vector2>>(pattern.AllPoints.Count());
            // Holds the positions of every point from all chains, in the pattern's stored order.
            var plist = pattern.AllPoints.Select((x) => { return x.Position; }).ToList();

            /* Step one, remove clusters by collecting all stars that have a distance of "distance" to another star
            structure { star: list<closestStar, else> } */
            for (int i = 0; i < plist.Count(); ++i) {
                Vector2 star = plist[i];
                // Each point looks only at later points (j > i), so a near pair is recorded once,
                // under the earlier point. Identical positions merge into one key because the
                // dictionary is keyed by Vector2. Example with distance 0.1 and points A(0,0),
                // B(0.05,0), C(1,0): A maps to [B], while B and C map to empty lists.
                if (!points.ContainsKey(star)) {
                    var close = new List<Vector2>();
                    for (int j = i + 1; j < plist.Count(); ++j) {
                        Vector2 other = plist[j];
                        if (other != star && Vector2.Distance(other, star) <= distance && !close.Contains(other)) {
                            close.Add(other);
                        }
                    }
                    points.Add(star, close);
                }
            }

            var closeStars = new List<int>(points.Count());
            /* Step two: find and remove pattern */
            while (true) {
                /* find star with most closest stars*/
                var acc = 0;
                closeStars.Clear();
                /* step one: adjacent stars have minimal distance..note them */
                for (int i = 0; i < points.Count; ++i) {
                    Vector2 star = points.Keys.ElementAt(i);
                    var count = points[star].Count;
                    // Collects every point that ties for the highest near-neighbour count. If all
                    // counts are zero, acc stays 0 and the method returns the remaining keys.
                    if (count >= acc) {
                        if (count > acc) {
                            closeStars.Clear();
                            acc = count;
                        }
                        closeStars.Add(i);
                    }
                }
                /* nothing found... */
                if (acc == 0) {
                    /*return */
                    return new List<Vector2>(points.Keys);
                }

                /* find index of star with est distance to others (amongst closeStars, of course) */
                var maxdist = 0f;
                int best = 0;

                for (int i = 0; i < closeStars.Count; ++i) {
                    Vector2 star = points.Keys.ElementAt(closeStars[i]);
                    var mindist = float.PositiveInfinity;
                    for (int j = 0; j < points.Count; ++j) {
                        // Candidates are normally measured only against non-candidates. When every
                        // remaining point is a candidate, all points are measured, the point
                        // itself included. The minimum is then zero and best stays at the first
                        // candidate. In the A/B/C example, A is the only candidate: its nearest
                        // non-candidate is B at 0.05, so A is removed and B and C are returned.
                        if (closeStars.Count == points.Count || !closeStars.Contains(j)) { //skip elements already seen
                            var dist = Vector2.Distance(star, points.Keys.ElementAt(j));
                            if (dist < mindist) {
                                mindist = dist;
                                // Once this point's nearest distance drops below the best value
                                // found so far, it cannot win, so the scan stops.
                                if (mindist < maxdist) /* small optimzing: we already got a bunch of distances larger that mindist return early*/ {
                                    break;
                                }
                            }
                        }
                    }
                    // The strict comparison keeps the earliest candidate when two candidates have
                    // the same nearest distance.
                    if (mindist > maxdist) {
                        maxdist = mindist;
                        best = i;
                    }
                }


                /* Remove star with largest distance to others */
                var toremove = points.Keys.ElementAt(closeStars[best]);
                // Removing the point from every other close list lowers the counts each round. The
                // loop ends when no recorded pair is left.
                points.Remove(toremove);
                foreach (var ov in points.Values) {
                    ov.Remove(toremove);
                }
            }

        }


        /* create stars until IsComplete equals true */
        private void UpdateProgress() {
            // Skipped until a non-empty pattern is set. localProgress stays fixed, so the loop
            // only adds or only removes stars, and the key snapshot taken before it stays valid
            // for removals.
            if (pattern != null && pattern.Length > 0) {
                var localProgress = globalProgress % starPositions.Count;
                var keys = new List<Vector2>(stars.Keys);
                while (localProgress != stars.Count) {
                    if (localProgress > stars.Count) {
                        var star = CreateStar();
                        // Restored stars appear at their target at once with their trail cleared.
                        // Shoot is never called for them, so no creation-finished event fires.
                        star.transform.position = star.targetPosition;
                        star.GetComponent<TrailRenderer>().Clear();
                    }
                    else if (localProgress < stars.Count) {
                        Vector2 key = keys[RandRange.RandInt(0, keys.Count)];
                        Destroy(stars[key].gameObject);
                        stars.Remove(key);
                        keys.Remove(key);
                    }
                }
            }

        }

        /* Animation that starts when all stars of the current pattern are at their target positon and connects lines between stars */
        private void AnimatePatternCompletion() {
            // The flag keeps repeated creation-finished callbacks from building the lines twice.
            // It is cleared only when ExplodeStars runs.
            if (IsComplete && !endingAnimationRunning) {
                endingAnimationRunning = true;
                SoundEngine.Instance.Play (starBurstSound, 1f, 1f);
                // Grouping by Root gives one line per chain. Points keep their stored order inside
                // each group, so the line follows the chain.
                var linesPoints = pattern.AllPoints.GroupBy((p) => p.Root, (p) => p);
                // The template is enabled only while copies are made, so the copies start active
                // while the template itself stays hidden.
                lineModel.SetActive(true);
                Color invisible = new Color(1, 1, 1, 0);
                foreach (var lineType in linesPoints) {
                    var line = Instantiate(lineModel, this.transform).GetComponent<LineRenderer>();
                    lines.Add(line);
                    line.startColor = line.endColor = invisible;
                    var root = lineType.First();
                    // Only a chain stored as closed has a Previous on its root (ReadBinary links
                    // it to the last point), so only such chains draw as a loop.
                    bool hasNext = root.Previous != null;
                    line.positionCount = lineType.Count();
                    line.loop = hasNext;
                    for (int i = 0; i < lineType.Count(); ++i) {
                        var pos = lineType.ElementAt(i).Position;
                        line.SetPosition(i, pos);
                    }
                }
                lineModel.SetActive(false);
                // Fades the lines linearly up to half alpha over the visible duration, then starts
                // the explosions. The id is kept so OnDestroy can stop this tween.
                var tween = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "LineAlpha", .5f), PATTERN_VISIBLE_DURATION).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                tween.setCompletionHandler((tr) => {
                    ExplodeStars();
                });
                patternLineAlphaTweenId = tween.getId();
            }
        }
        /* Start the animation of stars colapsing into bursts, then start the fading of the line objects */
        private void ExplodeStars() {
            // Each Explode later reports back through HandleStarExplosionFinishing, which removes
            // that star. The lines fade to zero over one second and are then cleaned up.
            endingAnimationRunning = false;
            foreach (var star in stars.Values) {
                star.Explode();
            }
            var tween = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "LineAlpha", 0), 1f).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            tween.setCompletionHandler((tr) => {
                HandleLineFadeFinishing();
            });
            patternLineAlphaTweenId = tween.getId();
            SoundEngine.Instance.Play(patternCompleteSound, .75f, 1f);
        }
        /* when the lines have fade out, clean up and generate new pattern */
        private void HandleLineFadeFinishing() {
            foreach (var line in lines) {
                Destroy(line.gameObject);
            }
            lines.Clear();
            // The factory avoids giving the just-used asset again when it has at least two. The
            // stars are removed separately by the explosion handler, not here.
            pattern = factory.GetRandom();
            starPositions = FilterOutNearPoints(pattern, PATTERN_POINT_DISTANCE);
        }

        /* Block stars player actions and allow starting shooting star again when burst animation is done */
        private void HandleStarExplosionFinishing(ShootingStar star) {
            // Finds the dictionary key by a linear search on the value. Observers fire only when
            // the last exploding star is gone, so the whole burst counts as one animation.
            stars.Remove(stars.First((kvp) => kvp.Value == star).Key);
            Destroy(star.gameObject);
            if (stars.Count == 0 && AnimationFinishedObservers != null) {
                AnimationFinishedObservers.Invoke();
            }
        }

        /* Block stars player actions and allow starting shooting star again when the shooting animation is done */
        private void HandleStarCreationFinishing(ShootingStar star) {
            // When the star that just landed fills the pattern, observers are not told now; they
            // are told after the explosions have removed every star.
            if (IsComplete) {
                AnimatePatternCompletion();
            } else {
                /* dont send allowing message when any star is still in shooting animation */
                foreach (var item in stars.Values) {
                    if (item.IsAnimating) {
                        return;
                    }
                }
                /* call observers */
                if (AnimationFinishedObservers != null) {
                    AnimationFinishedObservers.Invoke();
                }
            }
        }

        /* object creation */
        private ShootingStar CreateStar() {
            if (!IsComplete) {
                // Except compares Vector2 values, so positions already holding a star are left out
                // and the target is picked uniformly from the free ones.
                var possibleTargets = starPositions.Except(stars.Keys);
                Vector2 p = possibleTargets.ElementAt(RandRange.RandInt(0, possibleTargets.Count()));
                var starObject = Instantiate(shootingStarPrefab);
                starObject.ChangeLayerRecursively(LayerMask.NameToLayer("Mid Depth"));
                starObject.transform.parent = starContainer.transform;
                var star = starObject.GetComponent<ShootingStar>();
                star.BurstAnimationFinishedObservers += HandleStarCreationFinishing;
                star.ExplosionAnimationFinishedObservers += HandleStarExplosionFinishing;
                // x and y follow this object's transform, while z is then forced to this object's
                // own z.
                var targetV3 = transform.TransformPoint(new Vector3(p.x, p.y, starObject.transform.position.z));
                star.targetPosition = new Vector3(targetV3.x, targetV3.y, transform.position.z);
                // The star is registered before it flies, so Progress, IsComplete and IsAnimating
                // count it at once.
                stars.Add(p, star);
                starObject.GetComponent<TrailRenderer>().Clear();
                return star;
            }
            return null;
        }

        /* If we even want to send out another one */
        public ShootingStar ShootNextStar() {
            // Returns null once the pattern is full, and in that case no star flies and no event
            // follows.
            var star = CreateStar();
            if (star != null) {
                star.Shoot();
            }
            return star;
        }
    }
}
