/*
 * Jitters an object randomly around the position captured once in Start. This lasts for shakeTime
 * seconds after each enable, or forever when continuousShake is set. Afterwards the object is put
 * back and the component disables itself. UI objects move their anchoredPosition within a circle
 * of radius shakeAmount; other objects move their world position within a sphere.
 */
using UnityEngine;

public class Shake : MonoBehaviour {
    public bool continuousShake;
    public float shakeTime = 1f;
    public float shakeAmount = 0.2f;

    private Vector3 originalPos;
    private float timer;
    private RectTransform rectTrans;

    private void Start() {
        if( transform is RectTransform ) {
            rectTrans = (RectTransform)transform;
            originalPos = rectTrans.anchoredPosition;
        } else {
            originalPos = transform.position;
        }
    }
    private void OnEnable() {
        timer = 0;
    }

    private void Update() {
        timer += Time.deltaTime;
        if(continuousShake || timer < shakeTime) {
            if( rectTrans != null ) {
                rectTrans.anchoredPosition = (Vector2)originalPos + Random.insideUnitCircle * shakeAmount;
            } else {
                transform.position = originalPos + Random.insideUnitSphere * shakeAmount;
            }
        } else {
            enabled = false;
            if( rectTrans != null ) {
                rectTrans.anchoredPosition = originalPos;
            } else { 
                transform.position = originalPos;
            }
        }
    }
}
