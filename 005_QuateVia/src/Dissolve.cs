/*
 * Drives the _SliceAmount shader value of one MeshRenderer from 0 toward 1 while dissolving is
 * set, at a rate of 1/time per second. It uses a MaterialPropertyBlock so the shared material is
 * left unchanged.
 */
using UnityEngine;

public class Dissolve : MonoBehaviour
{
    public float time = 1f;
    public bool dissolving { get; set; }

    [SerializeField]
    MeshRenderer meshRenderer;

    int sliceAmountID;

    float value;
    float speed;

    MaterialPropertyBlock mpb;

    private void Awake()
    {
        sliceAmountID = Shader.PropertyToID("_SliceAmount");
        mpb = new MaterialPropertyBlock();

        SetDissolveValue(0f);
        // With time 1, speed is 1 and the value reaches 1 after one second.
        speed = 1f / time;
    }

    public void Reset()
    {
	    dissolving = false;
	    value = 0;
	    SetDissolveValue(0);
    }

    void Update()
    {
        if (dissolving)
        {
            value += Time.deltaTime * speed;
            if (value >= 1f)
            {
                dissolving = false;
                SetDissolveValue(1f);
            }
            else
            {
                SetDissolveValue(value);
            }
        }   
    }

    void SetDissolveValue(float value)
    {
        mpb.SetFloat(sliceAmountID, value);
        meshRenderer.SetPropertyBlock(mpb);
    }
}
