/*
 * Rocks the object about its local X axis. The angle is sin(timer) times currentSwingAngle, where
 * timer grows by deltaTime × SwingSpeed. currentSwingAngle eases toward SwingAngle over about 0.25
 * seconds, so amplitude changes never jump.
 */
using UnityEngine;
using QuateVia;

public class Swing : MonoBehaviour {
    private float timer = 0;
    public float SwingAngle {get;set;}
    private float _swingSpeed = 1;
    public float SwingSpeed {
        get {
            return _swingSpeed;
        }
        set {
            _swingSpeed = value;
        }
    }
    
    private float currentSwingAngle;
    private float swingAngleVelocity;

    private void Update() {
        // Nothing happens while game time is stopped.
        if(Time.deltaTime <= 0) return;
        currentSwingAngle = Mathf.SmoothDamp(currentSwingAngle, SwingAngle, ref swingAngleVelocity, 0.25f);
        timer += Time.deltaTime * SwingSpeed;
        float swingValue = Mathf.Sin(timer) * currentSwingAngle;
        transform.localEulerAngles = new Vector3(swingValue, 0, 0);
    }

}
