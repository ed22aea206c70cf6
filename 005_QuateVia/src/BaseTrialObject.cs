/*
 * Base for a game object that represents one TrialItem in a trial. The TrialItem lives on an
 * ItemHolder component created on first access. The item's sound clip is loaded lazily and
 * unloaded on deactivation. Setting ItemState dispatches to Activate, Disable or Deactivate.
 * ResetTrialObject returns the object to the deactivated state, which turns the whole GameObject
 * off.
 */
using QuateVia.adaptation;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class BaseTrialObject : MonoBehaviour
{
    public enum TrialItemState
    {
        ACTIVE, DISABLED, DEACTIVATED
    }

    [Tooltip("Set this to > 0 if you need to specify a certain radius for the highlight particles.")]
    public float particleRadiusOverride;

    /// <summary>
    /// Loads data serialized under the name tmpText into this field.
    /// </summary>
    [FormerlySerializedAs("tmpText")]
    public TMP_Text text;

    protected ItemHolder itemHolder;
    /// <summary>
    /// Starts as ACTIVE, the enum's default value, so setting ACTIVE on a fresh object does not
    /// call Activate.
    /// </summary>
    protected TrialItemState _itemState;
    protected AudioClip _soundClip;

    public abstract bool TextEnabled { get; set; }

    internal ItemHolder ItemHolder
    {
        get
        {
            // Gets or adds the ItemHolder once and caches it, so the item is stored on the
            // GameObject itself.
            if (itemHolder == null)
            {
                itemHolder = gameObject.GetComponent<ItemHolder>();
                if (itemHolder == null)
                {
                    itemHolder = gameObject.AddComponent<ItemHolder>();
                }
            }
            return itemHolder;
        }
    }

    /// <summary>
    /// Item state is used to show the trial item and to disable its colliders.
    /// </summary>
    public virtual TrialItemState ItemState
    {
        get { return _itemState; }
        set
        {
            // Assigning the current state again does nothing, so the state methods run only on a
            // change.
            if (_itemState != value)
            {
                _itemState = value;
                switch (value)
                {
                    case TrialItemState.ACTIVE:
                        Activate();
                        break;

                    case TrialItemState.DEACTIVATED:
                        Deactivate();
                        break;

                    case TrialItemState.DISABLED:
                        Disable();
                        break;

                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// This is used to activate the trial object
    /// </summary>
    protected abstract void Activate();

    /// <summary>
    /// Note: Implement this as a visual disabled state as opposed to Deactivate
    /// </summary>
    protected abstract void Disable();

    public AudioClip SoundClip
    {
        get
        {
            // A failed load leaves the field null, so the next access tries again.
            if (_soundClip == null)
            {
                try
                {
                    _soundClip = BaseSoundEngine.LoadClip(Item.FirstItemSound);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("No sound found for item " + Item.name);
                    Debug.LogException(e);
                }

            }

            return _soundClip;
        }
    }

    public virtual TrialItem Item
    {
        get { return ItemHolder.item; }
        set { ItemHolder.item = value; }
    }

    /// <summary> Deactivates the object and resets all the visual parameters.</summary>
    protected virtual void Deactivate()
    {
        // The clip is unloaded and the field cleared, so SoundClip reloads it if the object is
        // reused.
        if (_soundClip != null)
        {
            Resources.UnloadAsset(_soundClip);
            _soundClip = null;
        }

        gameObject.SetActive(false);
    }

    /// <summary> Resets the object to its starting, unstarted state. </summary>
    public virtual void ResetTrialObject()
    {
        DelayedTrialItemResetter delayedResetter = GetComponent<DelayedTrialItemResetter>();
        if (delayedResetter != null)
        {
            delayedResetter.StopDelayedReset();
        }

        // Calls Deactivate only if the object is not already DEACTIVATED.
        ItemState = TrialItemState.DEACTIVATED;
    }
}
