/*
 * Drives a countdown bar built on a Unity UI Slider, reusing a scene object named HourGlass or
 * instantiating the prefab of that name from Resources. StartHourglass sets the total time and
 * resets progress. After that, each CurrentTime assignment turns elapsed time into a 0-to-1
 * fraction and shows the remaining part on the slider. The bar's colour is read from and written
 * to the Image on its Fill Area/Fill child.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
/// <summary>
/// Interface for HourGlass UI element.
/// </summary>
public class HourGlass
{
    #region Variables

    private const string INSTANCE_NAME = "HourGlass";

    private Slider slider;
    private RectTransform fillRect;
    private Image fillImage;

    private GameObject hourGlassObj;

    private float _currentTime = 0;

    #endregion

    #region Variables

    public float maxTime { get; private set; }

    public float CurrentTime
    {
        get
        {
            return _currentTime;
        }
        set
        {
            // Example: maxTime 10 and CurrentTime 2.5 give position 0.25 and slider value 0.75;
            // times past maxTime clamp to an empty bar. maxTime stays 0 until StartHourglass sets
            // it.
            _currentTime = value; position = Mathf.Clamp01(_currentTime / maxTime);

            if (slider != null)
                slider.value = 1 - position;
        }
    }

    public HourGlassType Type { get; set; }

	public Color color
	{
		get
		{
			return fillImage.color;
		}
		set
		{
			fillImage.color = value;
		}
	}

    public enum HourGlassType
    {
        LevelTimeout,
        TrialTimeout
    }

    private float position = 1.0f; // Position is from 0.0 to 1.0.

    public bool visible
    {
        get { return hourGlassObj.activeSelf; }
        set { hourGlassObj.SetActive(value); }
    }

    #endregion


    #region Initialize, start and destroy

    public HourGlass(HourGlassType type)
    {
        hourGlassObj = GameObject.Find(INSTANCE_NAME);

        Type = type;

        // The UI element does not exist in the scene, instantiate from resources
        if (hourGlassObj == null)
        {
            hourGlassObj = UnityEngine.Object.Instantiate(Resources.Load(INSTANCE_NAME)) as GameObject;
            hourGlassObj.name = INSTANCE_NAME;
        }

		slider = hourGlassObj.GetComponent<Slider>();
        // Before StartHourglass runs, position is 1, so the bar starts empty.
        slider.value = 1 - position;

		// The object needs a child at this path carrying an Image, or the next line throws
		// NullReferenceException and the color property cannot work.
		fillRect = (RectTransform)hourGlassObj.transform.Find("Fill Area/Fill");
		fillImage = fillRect.GetComponent<Image>();

        hourGlassObj.SetActive(true);
    }

    /// <summary>
    /// Starts the hourglass with seconds.
    /// </summary>
    /// <param name="seconds">Seconds.</param>
    public virtual void StartHourglass(float seconds)
    {
        this.maxTime = seconds;
        this.position = 0.0f;
        this.CurrentTime= 0.0f;
    }

    /// <summary>
    /// Ends the trial, clamping the hourglass position.
    /// </summary>
    public virtual void EndTrial()
    {
        if (position >= 1.0f)
            position = 1.0f;
    }

    #endregion
}
}
