/*
 * Base for containers that own a list of map objects, parent them under themselves, destroy them
 * on removal and fade their transparency. Every tweened fade goes through the one Alpha property.
 * SetAlpha records the target objects, then either sets each target's alpha at once or tweens Alpha
 * with GoKitLite, and the setter pushes each value only to those targets through the subclass's
 * SetAlpha. Only one fade runs at a time: a new one stops the previous tween and replaces the
 * target set. The public fade methods are coroutines that wait for the tween to end and can
 * destroy the faded objects afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Implements the most common functionality of containers that hold MapPawns and MapDecorators
    /// </summary>
    /// <typeparam name="T">The type of the contained objects</typeparam>
    public abstract class MapObjectContainer<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// Id of the running GoKitLite alpha tween, -1 before the first fade.
        /// </summary>
        protected int alphaTween = -1;
        /// <summary>
        /// Last alpha applied, shared by all fades and the starting point the tween reads.
        /// </summary>
        protected float currentAlpha = 1f;

        public float Alpha
        {
            get { return currentAlpha; }
            set
            {
                // Unchanged values are skipped; with no target list every object is set, otherwise
                // only members of alphaTargets, so with two targets among five objects Alpha = 0.5
                // changes just those two.
                if (System.Math.Abs(currentAlpha - value) > Mathf.Epsilon)
                {
                    ApplyAlpha(value);
                }
            }
        }

        private void ApplyAlpha(float value)
        {
            for (int i = 0; i < containerObjects.Count; ++i)
            {
                if (alphaTargets == null || alphaTargets.Contains(containerObjects[i]))
                {
                    SetAlpha(containerObjects[i], value);
                }
            }
            currentAlpha = value;
        }

        public int Count { get { return containerObjects.Count; } }

        public T this[int i]
        {
            get { return containerObjects[i]; }
            set { containerObjects[i] = value; }
        }

        protected List<T> containerObjects = new List<T>();

        /// <summary>
        /// Copy of the list given to the latest fade; also decides which objects that fade
        /// destroys.
        /// </summary>
        protected IList<T> alphaTargets;
        protected bool destroyAlphaTargetsAfterFading;

        protected abstract float GetAlpha(T containerObject);
        protected abstract void SetAlpha(T containerObject, float alpha);

        public void Clear()
        {
            // The running tween is stopped first so it no longer drives Alpha while the objects
            // are destroyed.
            GoKitLite.instance.stopTween(alphaTween, false);
            if (alphaTargets != null)
            {
                alphaTargets.Clear();
            }
            foreach (T containerObject in containerObjects)
            {
                Destroy(containerObject.gameObject);
            }
            containerObjects.Clear();
        }

        public IEnumerator FadeOutAll(float duration = 0, bool destroyAfter = false)
        {
            yield return StartCoroutine(
                SetAlpha(0, duration, this.containerObjects, destroyAfter)
                );
        }

        public IEnumerator FadeInAll(float duration = 0)
        {
            yield return StartCoroutine(
                SetAlpha(1, duration, this.containerObjects, false)
                );
        }

        public IEnumerator FadeOutOnly(IList<T> onlyObjects, float duration = 0, bool destroyAfter = false)
        {
            yield return StartCoroutine(
                SetAlpha(0, duration, onlyObjects, destroyAfter)
                );
        }

        public IEnumerator FadeInOnly(IList<T> onlyObjects, float duration = 0)
        {
            yield return StartCoroutine(
                SetAlpha(1, duration, onlyObjects, false)
                );
        }

        public IEnumerator FadeOutExcept(IList<T> exceptObjects, float duration = 0, bool destroyAfter = false)
        {
            // Except compares with default equality and also removes duplicates.
            List<T> targetObjects = this.containerObjects.Except(exceptObjects).ToList();
            yield return StartCoroutine(SetAlpha(0, duration, targetObjects, destroyAfter));
        }

        public IEnumerator FadeInExcept(IList<T> exceptObjects, float duration = 0)
        {
            List<T> targetObjects = this.containerObjects.Except(exceptObjects).ToList();
            yield return StartCoroutine(SetAlpha(1, duration, targetObjects, false));
        }

        private IEnumerator SetAlpha(float alpha, float duration, IList<T> targetObjects, bool destroyAfter = false)
        {
            // An empty target list ends at once without stopping the running fade.
            if (targetObjects != null && targetObjects.Count == 0)
            {
                yield break;
            }

            // Flag and targets are shared fields, so a fade started while another still waits
            // replaces what the earlier coroutine will destroy when it resumes.
            this.destroyAlphaTargetsAfterFading = destroyAfter;
            GoKitLite.instance.stopTween(alphaTween, false);
            alphaTargets = new List<T>(targetObjects);

            // Set alpha directly when duration is zero
            if (duration == 0)
            {
                // No tween is started, so the wait below ends at once and the destroy step still
                // runs.
                // ApplyAlpha, not the Alpha setter, so targets are set even when currentAlpha
                // already holds this value.
                ApplyAlpha(alpha);
            }
            else
            {
                // Ok, if we are here, we have some work to do
                currentAlpha = GetAlpha(alphaTargets[0]);
                // The tween starts from the first target's actual alpha, set into currentAlpha just
                // above; a target at 0.2 fading to 1 over 2 seconds rises linearly by 0.4 per second.
                alphaTween = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "Alpha", alpha, false), duration)
                    .setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Linear.EaseNone)
                    .getId();
            }

            // Polled each frame; the loop also ends when another fade or Clear stops this tween.
            while (GoKitLite.instance.isTweenActive(alphaTween))
            {
                yield return null;
            }

            if (this.destroyAlphaTargetsAfterFading)
            {
                // Walking backwards keeps RemoveAt from shifting indexes not yet visited.
                for (int i = containerObjects.Count - 1; i >= 0; --i)
                {
                    T obj = containerObjects[i];
                    if (alphaTargets.Contains(obj))
                    {
                        Destroy(obj.gameObject);
                        containerObjects.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Index must be in range; the object's GameObject is destroyed and its entry dropped.
        /// </summary>
        protected void RemoveObjectAt(int index)
        {
            Destroy(containerObjects[index].gameObject);
            containerObjects.RemoveAt(index);
        }

        protected bool RemoveObject(T containerObject)
        {
            int index = containerObjects.IndexOf(containerObject);
            if (index >= 0)
            {
                RemoveObjectAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null is ignored; added objects are reparented under the container so they move with it.
        /// </summary>
        protected void AddObject(T containerObject)
        {
            if (containerObject != null)
            {
                containerObject.transform.parent = this.transform;
                containerObjects.Add(containerObject);
            }
        }
    }
}
