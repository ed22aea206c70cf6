/// <summary>
/// Contains value of the nominal Dots Per Inch for a typical glossy 17" LCD monitor, used to test sizes among all Unity platforms.
/// Used as base size for testing activity sizing and positioning in debug editor.
/// http://www.clickmarketing.com/dot-pitch.aspx
/// http://en.wikipedia.org/wiki/ISO/IEC_10646_character_encodings
/// 
/// This MUST be put on a global scope due to static functions and variables to be accessible after this file has been compiled.
/// </summary>
public class ScreenDPI
{
    #region Public
    /// <summary>
    /// Used as the baseline for DPIMultiplier and as the fallback when Screen.dpi reports zero or
    /// less. For example, a device reporting 192 DPI gives a multiplier of 2.
    /// </summary>
    public const float DEFAULT_DPI = 96f;
    
	private static float cachedDPI;
    /// <summary>
    /// The DPI is read from Screen.dpi only once per run; later reads return the cached value even
    /// if the display changes.
    /// </summary>
    private static bool initialized = false;
    /// <summary>
    /// Dots per inch for the current device.
    /// </summary>
    /// <value>The dpi.</value>
    public static float DPI
    { 
        get 
        {
            if(!initialized)
            {
                initialized = true;
                cachedDPI = UnityEngine.Screen.dpi;

                // Screen.dpi returns 0 when the platform cannot tell, so that case falls back to
                // 96.
                if(cachedDPI <= 0)
                    cachedDPI = DEFAULT_DPI;
            }
            return cachedDPI;
        }
    }

    /// <summary>
    /// Multiplier for the right size of activity elements.
    /// </summary>
    /// <returns>The screen to DPI multiplier.</returns>
    public static float DPIMultiplier
    { get { return DPI/DEFAULT_DPI; } }
    #endregion

    /// <summary>
    /// Currently the same as DPI, with no simulation applied.
    /// </summary>
    public static float SimulatedDPI
    {
        get
        {
            return ScreenDPI.DPI;
        }
    }
}
