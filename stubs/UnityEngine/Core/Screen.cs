// Stand-in for Unity's UnityEngine.Screen, Resolution, ScreenOrientation, FullScreenMode: a fixed 1920x1080 screen whose settings are kept.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// Only the current resolution is listed, with its refresh rate fixed at 60; Unity lists
        /// the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        /// <summary>
        /// The refresh rate is ignored and the new size is only stored, taking effect at once;
        /// Unity switches the display mode and applies it later.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }
}

namespace UnityEngine.Device
{
    public static class Screen
    {
        public static int width => UnityEngine.Screen.width;
        public static int height => UnityEngine.Screen.height;
        public static float dpi => UnityEngine.Screen.dpi;
        public static ScreenOrientation orientation { get => UnityEngine.Screen.orientation; set => UnityEngine.Screen.orientation = value; }
        public static bool fullScreen { get => UnityEngine.Screen.fullScreen; set => UnityEngine.Screen.fullScreen = value; }
        public static Rect safeArea => UnityEngine.Screen.safeArea;
        public static int sleepTimeout { get => UnityEngine.Screen.sleepTimeout; set => UnityEngine.Screen.sleepTimeout = value; }
        public static Resolution currentResolution => UnityEngine.Screen.currentResolution;
        public static Resolution[] resolutions => UnityEngine.Screen.resolutions;
        public static void SetResolution(int width, int height, bool fullscreen) => UnityEngine.Screen.SetResolution(width, height, fullscreen);
    }
}
