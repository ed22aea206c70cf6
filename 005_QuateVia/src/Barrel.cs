/*
 * Binds sparkEffect to the "Spark Effect" child's particle system in Awake, replacing any assigned
 * value.
 */
using UnityEngine;

public class Barrel:MonoBehaviour{
    public ParticleSystem sparkEffect;
    void Awake()
    {
        sparkEffect = transform.Find("Spark Effect").GetComponent<ParticleSystem>();
    }
}
