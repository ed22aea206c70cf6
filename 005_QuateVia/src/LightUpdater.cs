/*
 * Animates a light by fading between randomly picked colours while pulsing its intensity and
 * spinning it; each fade lasts colorChangeTime, and then a new target colour is chosen.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightUpdater : MonoBehaviour
{
    [SerializeField]
    private Color[] colors = { Color.red, Color.green, Color.blue };
    public float colorChangeTime = 0.5f;

    private Light _light;
    private Transform _transform;

    private Color prevColor;
    private Color nextColor;
    private float timer;

    private void Awake()
    {
        _transform = transform;
        _light = GetComponent<Light>();

        // Seeding nextColor first lets ChooseColors copy it into prevColor, so the first fade
        // starts from a palette colour. colors must hold at least one entry.
        nextColor = colors[Random.Range(0, colors.Length)];
        ChooseColors();
        timer = 0;
    }

    private void ChooseColors()
    {
        prevColor = nextColor;
        // Up to ten random picks look for a colour that is not CloseEnough to the previous one at
        // tolerance 0.1; if all ten fail, the last pick is kept even if it matches.
        for (int i = 0; i < 10; ++i)
        {
            nextColor = colors[Random.Range(0, colors.Length)];
            if (!nextColor.CloseEnough(prevColor, 0.1f))
                break;
        }

    }

    private void Update()
    {
        _light.color = Color.Lerp(prevColor, nextColor, timer / colorChangeTime);
        // Sine plus 1.5 keeps intensity between 0.5 and 2.5, with one cycle every π seconds.
        _light.intensity = Mathf.Sin(Time.time * 2f) + 1.5f;

        timer += Time.deltaTime;
        if (timer > colorChangeTime)
        {
            timer = 0;
            ChooseColors();
        }

        _transform.localRotation = Quaternion.Euler(Time.time * 80f, Time.time * 60f, 0);
    }
}
