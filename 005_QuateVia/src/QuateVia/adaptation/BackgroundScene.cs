/*
 * Background scenes a trial game may load under its own scene, as flags: the game picks one of
 * those set at random and loads the scene of that name. None (also written Template, Default and
 * OnlyFirstOne by the games that then set up their own background) loads nothing. The aliases
 * below give the other names the games use for this enum. A cutscene level names its background
 * scene by content segment instead.
 */
global using BackgroundScenes = QuateVia.adaptation.BackgroundScene;
global using BackgroundSceneMode = QuateVia.adaptation.BackgroundScene;
global using BackgroundScenesType = QuateVia.adaptation.BackgroundScene;
using System;

namespace QuateVia.adaptation
{
    [Flags]
    public enum BackgroundScene
    {
        None = 0,
        Template = None,
        Default = None,
        OnlyFirstOne = None,
    }

    [Serializable]
    public class GarravoAnimationBackgroundScene
    {
        public string segment;
        public string sceneName;
    }
}
