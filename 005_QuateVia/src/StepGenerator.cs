/*
 * Leaves fading footprint sprites behind a walking object. FootStep takes a step index, reuses an
 * inactive sprite from the pool or makes a new one, and places it from the per-index offset.
 * Update fades every active print and deactivates it at zero alpha, which puts it back in the
 * pool. On a PlayerAvatar the component moves itself onto the avatar's model instance so that
 * footprints follow the model's transform.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.avatar;

public class StepGenerator : MonoBehaviour
{
    /// <summary>
    /// Holds every footprint ever made, active or not. It only grows when every entry is active at
    /// the moment a new step is needed.
    /// </summary>
    List<SpriteRenderer> stepPool = new List<SpriteRenderer>(6);
    private GameObject stepPoolObject;
    public Sprite stepSprite;
    public Vector2 stepScale = Vector2.one;
    public Vector3[] stepOffsets;
    public Color stepInitialColor = Color.black;
    public float fadingSpeed = 0.1f;
    #region MonoBehaviour
    // Start is called before the first frame update
    void Start()
    {
        // On an avatar, a copy is added to the model and given these settings, and this component
        // removes itself. The copy's own Start creates the pool object, unless the model also
        // carries a PlayerAvatar.
        PlayerAvatar player = GetComponent<PlayerAvatar>();
        if (player != null)
        {
            GameObject avatarModel = player.ModelInstance;
            StepGenerator generator = avatarModel.AddComponent<StepGenerator>();
            generator.Apply(this);
            Destroy(this);
        }
        else
        {
            stepPoolObject = new GameObject(name + " - Step Pool");
        }
    }

    public void Apply(StepGenerator other)
    {
        // The list instance is shared, not copied.
        this.stepPool = other.stepPool;
        this.stepPoolObject = other.stepPoolObject;
        this.stepScale = other.stepScale;
        this.stepSprite = other.stepSprite;
        this.stepOffsets = other.stepOffsets;
        this.stepInitialColor = other.stepInitialColor;
        this.fadingSpeed = other.fadingSpeed;
    }

    SpriteRenderer Create()
    {
        SpriteRenderer step = null;
        // Linear scan that reuses the first inactive print.
        for(int i = 0 ; i < stepPool.Count ; i++)
        {
            SpriteRenderer spriteObject = stepPool[i];
            if(spriteObject.gameObject.activeSelf == false)
            {
                step = spriteObject;
                break;
            }
        }
        if(step == null)
        {
            step = new GameObject("Step").AddComponent<SpriteRenderer>();
            step.transform.parent = stepPoolObject.transform;
            step.sprite = stepSprite;
            stepPool.Add(step);
        }
        step.gameObject.SetActive(true);
        step.color = stepInitialColor;
        // The base size is scaled by 0.3, and z reuses stepScale.x. For example, stepScale (1, 2)
        // gives a scale of (0.3, 0.6, 0.3).
        step.transform.localScale = new Vector3(stepScale.x * .3f, stepScale.y * .3f, stepScale.x * .3f);
        return step;
    }

    void UpdateFading()
    {
        for (int i = 0; i < stepPool.Count; i++)
        {
            SpriteRenderer step = stepPool[i];
            if (step.gameObject.activeSelf == true)
            {
                Color color = step.color;
                if(color.a > 0)
                {
                    // Alpha drops by fadingSpeed per second and is clamped at 0. At the default
                    // 0.1, a fully opaque print fades in 10 seconds and is deactivated on the next
                    // frame.
                    step.color = new Color(color.r, color.g, color.b, Mathf.Max(0, color.a - Time.deltaTime * fadingSpeed));
                }
                else
                {
                    step.gameObject.SetActive(false);
                }
            }
        }
    }

    void Update()
    {
        UpdateFading();
    }
    #endregion

    public void FootStep(int stepId)
    {
        // Step ids that have no entry in stepOffsets produce no print.
        if(stepId < stepOffsets.Length)
        {
            var footPrint = Create();
            // Both orientations keep the print flat on the ground and pointing in the object's
            // horizontal facing. Odd ids face up and even ids face down, so alternating steps come
            // out mirrored.
            var rot = Quaternion.LookRotation(Vector3.up, new Vector3(transform.forward.x, 0, transform.forward.z));
            if (stepId % 2 != 0)
                footPrint.transform.rotation = rot;
            else
                footPrint.transform.rotation = Quaternion.LookRotation(Vector3.down, new Vector3(transform.forward.x, 0, transform.forward.z));
            Vector3 offset = stepOffsets[stepId];
            // The offset is scaled per axis by the world scale and then rotated by the odd-step
            // orientation. Its z ends up vertical, its y along the facing direction and its x
            // sideways.
            footPrint.transform.position = transform.position + rot * new Vector3(transform.lossyScale.x * offset.x, transform.lossyScale.y * offset.y, transform.lossyScale.z * offset.z);
        }
    }
}
