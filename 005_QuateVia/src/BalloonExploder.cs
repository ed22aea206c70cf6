/*
 * Pops a balloon by hiding its renderer and playing an explosion particle effect at its position,
 * tinted from the balloon's colour. The effects come from a small pool shared by all balloons and
 * sit under a common group object. ResetExploder shows the balloon again.
 */
using UnityEngine;

public class BalloonExploder : MonoBehaviour
{
    const string POOL_GROUP_NAME = "Balloon Explosion Pool";
    const int EXPLOSION_EFFECT_POOL_SIZE = 4;

    static Transform defaultPoolGroup;
    public Transform poolGroup;

    public Renderer balloonRenderer;
    public ParticleSystem explosionEffectPrefab;

    /// <summary>
    /// Four slots shared by every exploder, filled lazily from the prefab of whichever exploder
    /// first reaches an empty slot. The index cycles, so the fifth explosion clears and reuses the
    /// first effect.
    /// </summary>
    static ParticleSystem[] explosionEffectPool;
    static int explosionEffectPoolIndex;



    void Awake()
    {
        if (explosionEffectPool == null)
        {
            explosionEffectPool = new ParticleSystem[EXPLOSION_EFFECT_POOL_SIZE];
        }

        if (defaultPoolGroup == null)
        {
            defaultPoolGroup = new GameObject(POOL_GROUP_NAME).transform;
        }

        if (poolGroup == null)
        {
            poolGroup = defaultPoolGroup;
        }
    }

    ParticleSystem GetFromPool()
    {
        var explosionEffect = explosionEffectPool[explosionEffectPoolIndex];

        if (explosionEffect == null)
        {
            explosionEffect = Instantiate(explosionEffectPrefab);
            explosionEffectPool[explosionEffectPoolIndex] = explosionEffect;
        }

        explosionEffectPoolIndex = (explosionEffectPoolIndex + 1) % explosionEffectPool.Length;

        return explosionEffect;
    }

    public void ResetExploder()
    {
        balloonRenderer.enabled = true;
    }

    public void Explode(Color particleTint)
    {
        var explosionEffect = GetFromPool();

        explosionEffect.Clear();
        var psMain = explosionEffect.main;

        // Particles range from 65% to 75% of the mesh colour, multiplied by the tint. For example,
        // base (1, 0.5, 0) with a white tint gives (0.65, 0.325, 0) to (0.75, 0.375, 0).
        RandomMeshColor meshColor = transform.parent.GetComponentInChildren<RandomMeshColor>();
        if (meshColor != null) {
            Color baseColor = meshColor.color32;
            Color minColor = new Color(baseColor.r * 0.65f, baseColor.g * 0.65f, baseColor.b * 0.65f) * particleTint;
            Color maxColor = new Color(baseColor.r * 0.75f, baseColor.g * 0.75f, baseColor.b * 0.75f) * particleTint;
            psMain.startColor = new ParticleSystem.MinMaxGradient(minColor, maxColor);
        }
        else {
            // With no RandomMeshColor under the parent, the start colour is just the tint.
            psMain.startColor = Color.white * particleTint;
        }

        if (poolGroup != null)
        {
            explosionEffect.transform.parent = poolGroup;
        }

        explosionEffect.transform.position = transform.position;
        explosionEffect.gameObject.SetActive(false);
        explosionEffect.transform.position = explosionEffect.transform.position;   // set triggers emit, reseed
        explosionEffect.gameObject.SetActive(true);

        explosionEffect.Play();

        balloonRenderer.enabled = false;
    }

}
