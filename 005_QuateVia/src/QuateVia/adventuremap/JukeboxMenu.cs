/*
 * A menu that lists the songs from SongList as buttons cloned from a template. Clicking a button
 * plays its clip on this object's AudioSource, swaps in the stop icon, tints the button and shows
 * a progress fill. Clicking the playing button again just stops it. Showing the menu pauses map
 * music and map input; hiding it restores both and stops the song. Update moves the progress fill
 * and resets everything when the clip ends.
 */
using QuateVia.sound;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap
{
    [RequireComponent(typeof(AudioSource))]
    public class JukeboxMenu : BaseMenu
    {
        [SerializeField]
        private GameObject buttonModel = null;
        [SerializeField]
        private Color activeButtonColor = Color.white;
        [SerializeField]
        private Sprite stopIcon = null;

        private Transform currentSongButton = null;
        private Image currentProgressFill = null;

        private AudioSource audioSrc = null;

        void Start()
        {
            // Buttons follow the order of the list file. They are cloned while the template is
            // still active, and then the template is hidden.
            int songCount = SongList.Instance.GetSongCount();

            for (int i = 0; i < songCount; ++i)
            {
                CreateSongButton(i);
            }

            buttonModel.SetActive(false);
            audioSrc = GetComponent<AudioSource>();
        }

        private void CreateSongButton(int index)
        {
            GameObject button = Instantiate(buttonModel, buttonModel.transform.parent);
            SongList.SongInfo songInfo = SongList.Instance.GetSongInfo(index);

            button.GetComponentInChildren<TMP_Text>().text = songInfo.caption;

            // The lambda captures this call's button and songInfo, so each button plays its own
            // song.
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                this.PlaySong(button, songInfo.filename);
            });

            button.transform.Find("Progress").gameObject.SetActive(false);
        }

        private void PlaySong(GameObject button, string file)
        {
            // The playing button is remembered before StopSong clears it; that is what makes a
            // second click act as stop.
            Transform previousButton = currentSongButton;
            StopSong();

            // The check comes after stopping, so a restricted click still stops the current song.
            if (LimitExtraActivitiesHandler.HandleRestriction())
            {
                return;
            }

            if (previousButton == button.transform)
                return;

            currentSongButton = button.transform;

            // Songs load from the songs folder by their listed file name; if the clip is null,
            // nothing plays or highlights.
            AudioClip clip = SoundEngine.LoadClip("sound/songs/" + file);

            if (clip != null)
            {
                Debug.Log("Play song " + file);

                audioSrc.clip = clip;
                audioSrc.Play();

                HighlightButton(button, true);

                currentProgressFill = currentSongButton.Find("Progress").GetComponent<Image>();
                currentProgressFill.gameObject.SetActive(true);
            }
        }

        private void Update()
        {
            if (audioSrc != null && audioSrc.clip != null)
            {
                if (currentProgressFill != null)
                {
                    // Fill = elapsed / length, clamped to 0–1.
                    currentProgressFill.fillAmount = Mathf.Clamp01(audioSrc.time / audioSrc.clip.length);
                }

                // When the clip ends, StopSong clears the clip, so this branch runs only once per
                // song.
                if (!audioSrc.isPlaying)
                {
                    StopSong();
                }
            }
        }

        internal override void OnShowMenu()
        {
            MusicEngine.Instance.PauseMusic(true);
            AdventureMapLevelSelector.Instance.EnableInputs = false;
        }

        internal override void OnHideMenu()
        {
            MusicEngine.Instance.PauseMusic(false);
            AdventureMapLevelSelector.Instance.EnableInputs = true;

            StopSong();
        }

        private void HighlightButton(GameObject button, bool hilight)
        {
            if (hilight)
            {
                button.transform.Find("Icon").GetComponent<Image>().overrideSprite = stopIcon;
                button.GetComponent<Image>().CrossFadeColor(activeButtonColor, 0.5f, true, false);
            }
            else
            {
                button.transform.Find("Icon").GetComponent<Image>().overrideSprite = null;
                // Fades back to the template's own Image color.
                button.GetComponent<Image>().CrossFadeColor(buttonModel.GetComponent<Image>().color, 0.5f, true, false);
            }
        }

        private void StopSong()
        {
            if (currentSongButton != null)
            {
                HighlightButton(currentSongButton.gameObject, false);
                currentSongButton = null;
            }

            if (currentProgressFill != null)
            {
                currentProgressFill.gameObject.SetActive(false);
                currentProgressFill = null;
            }

            audioSrc.Stop();
            // Clearing the clip stops Update from polling.
            audioSrc.clip = null;
        }
    }
}
