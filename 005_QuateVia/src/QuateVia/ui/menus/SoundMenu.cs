/*
 * Music and effects volume screen: music pauses while the screen is open, the sliders load the
 * stored volumes on show, and on hide the values are saved and reloaded by both audio engines
 * before music resumes.
 */
using QuateVia.files;
using QuateVia.sound;

namespace QuateVia.ui.menus
{
    public class SoundMenu : BaseMenu
    {
        public SoundVolumeSlider music;
        public SoundVolumeSlider effects;

        internal override void OnShowMenu()
        {
            base.OnShowMenu();
            MusicEngine.Instance.PauseMusic(true);
            LocalSettingsManager settings = LocalSettingsManager.Instance;
            music.volume = settings.MusicVolume;
            effects.volume = settings.EffectsVolume;
        }

        internal override void OnHideMenu()
        {
            // Saving comes before unpausing, so music resumes at the new volume; if the game is
            // exiting, music stays paused.
            Save();
            base.OnHideMenu();
            if (!Game.Exited)
            {
                MusicEngine.Instance.PauseMusic(false);
            }
        }

        private void Save()
        {
            LocalSettingsManager settings = LocalSettingsManager.Instance;
            settings.MusicVolume = music.volume;
            settings.EffectsVolume = effects.volume;
            settings.SaveChanges();
            SoundEngine.Instance.LoadEffectsVolume();
            MusicEngine.Instance.LoadMusicVolume();
            MusicEngine.Instance.MusicToggled();
        }
    }
}
