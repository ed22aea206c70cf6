/*
 * Builds a browsing screen for every sound under the "sound" resource folder. Start groups the
 * asset paths by folder, creates one button per folder in sorted order, then selects the first
 * folder. Selecting a folder recolours the chosen folder button and fills the sound panel from a
 * pool of sound buttons that is reused across selections. Pressing a sound button stops other
 * sounds and plays that asset, and folder buttons call back into this module through SelectFolder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;
using QuateVia.playerselector;

namespace QuateVia.game.testsounds
{
    public class SoundButton : MonoBehaviour
    {
        public Text text;
        public string soundAsset { get; set; }
        public void PlaySound()
        {
            // Stopping everything first keeps only one test sound audible at a time.
            QuateVia.sound.SoundEngine.Instance.StopAllSounds(false);
            QuateVia.sound.SoundEngine.Instance.LoadAndPlay(soundAsset, 1f);
        }
    }

    public class SoundFolderButton : MonoBehaviour
    {
        public Text text;
        public string folder { get; set; }
        public void SelectLetter()
        {
            // Hands the click to the SoundTest module found by FindModule, which ignores a repeat
            // click on the folder already selected.
            GameModule.FindModule<SoundTest>().SelectFolder(this);
        }
    }

    public class SoundTest : GameModule
    {
        public GameObject SoundFolderButtonPrefab;    //Reference to the prefab the script will use to instantiate folder buttons
        public GameObject soundButtonPrefab;  //Reference to the prefab the script will use to instantiate sound buttons
        public RectTransform startingLettersPanel;    //Reference to the panel that will be the parent of instantiated folder buttons
        public RectTransform soundButtonsPanel; //Reference to the panel that will be the parent of instantiated sound buttons
        public Color selectedFolderColor;

        List<SoundFolderButton> folderButtons = new List<SoundFolderButton>();
        List<SoundButton> soundButtons = new List<SoundButton>();
        List<string> folderNames = new List<string>();

        SoundFolderButton selectedButton;
        /// <summary>
        /// Folder keys compare case-insensitively, so folders differing only in case share one list
        /// and one button, labelled with the first spelling met.
        /// </summary>
        Dictionary<string, List<string>> soundsMap = new Dictionary<string, List<string>>(System.StringComparer.InvariantCultureIgnoreCase);

        void Start()
        {
            ListSoundFolders();
            // Throws when no sounds were found, because there is then no first folder button.
            SelectFolder(folderButtons[0]);
        }
        void ListSoundFolders()
        {
            var assets = ResourceList.Instance.ListSoundsInDirectory("sound", true, true);
            for (int i = 0; i < assets.Count; i++)
            {
                AddSound(assets[i]);
            }
            folderNames.Sort();
            for (int i = 0; i < folderNames.Count; i++)
            {
                AddFolderButton(folderNames[i]);
            }
            // Sorting each list here makes a folder's sounds appear in sorted order whenever it is
            // selected.
            foreach (var files in soundsMap.Values)
            {
                files.Sort();
            }
        }
        void AddFolderButton(string text)
        {
            SoundFolderButton soundFolderButton = Instantiate(SoundFolderButtonPrefab).GetComponent<SoundFolderButton>();
            soundFolderButton.folder = text;
            soundFolderButton.text.text = text;
            folderButtons.Add(soundFolderButton);
            soundFolderButton.transform.SetParent(startingLettersPanel, false);
        }
        void AddSound(string soundAssetPath)
        {
            int firstSlash = soundAssetPath.IndexOf('/');
            int lastSlash = soundAssetPath.LastIndexOf('/');

            string folder = string.Empty;

            if (lastSlash > 0 && lastSlash > firstSlash)
            {
                // The folder is everything between the first and last slash. "sound/letters/a.ogg"
                // gives "letters", "sound/a/b/c.ogg" gives "a/b", and a path with one slash or
                // none goes under the empty folder name.
                folder = soundAssetPath.Substring(firstSlash + 1, lastSlash - (firstSlash + 1));
            }

            List<string> files = null;
            if (soundsMap.ContainsKey(folder))
            {
                files = soundsMap[folder];
            }
            else
            {
                files = new List<string>();
                soundsMap[folder] = files;
                folderNames.Add(folder);
            }
            files.Add(soundAssetPath);
        }
        public void SelectFolder(SoundFolderButton button)
        {
            // Reselecting the current folder leaves the panel as it is.
            if (selectedButton == button) return;
            if (selectedButton != null)
            {
                selectedButton.GetComponent<Button>().image.color = Color.white;
            }
            selectedButton = button;
            selectedButton.GetComponent<Button>().image.color = selectedFolderColor;

            // Asks Unity to release assets that nothing references any more before the list is
            // rebuilt.
            Resources.UnloadUnusedAssets();

            // All pooled buttons are hidden first. GetSoundButton then reactivates them in list
            // order and only instantiates new ones when this folder has more sounds than the pool
            // holds.
            foreach (var soundButton in soundButtons)
            {
                soundButton.gameObject.SetActive(false);
            }
            var contents = soundsMap[button.folder];
            for (int i = 0; i < contents.Count; i++)
            {
                string soundAsset = contents[i];
                var soundButton = GetSoundButton();
                soundButton.soundAsset = soundAsset;
                // The label is the file name after the last slash, or the whole path if there is
                // no slash.
                soundButton.text.text = soundAsset.Substring(soundAsset.LastIndexOf('/') + 1);
            }
        }
        SoundButton GetSoundButton()
        {
            SoundButton soundButton = null;
            for (int i = 0; i < soundButtons.Count; i++)
            {
                var sb = soundButtons[i];
                if (!sb.gameObject.activeSelf)
                {
                    soundButton = sb;
                    soundButton.gameObject.SetActive(true);
                    break;
                }
            }
            if (soundButton == null)
            {
                soundButton = Instantiate(soundButtonPrefab).GetComponent<SoundButton>();
                soundButton.transform.SetParent(soundButtonsPanel, false);
                soundButtons.Add(soundButton);
            }
            return soundButton;
        }
        public override bool ExitModule()
        {
            // Leaving the test screen starts the player selector.
            PlayerSelector.StartPlayerSelector();
            return true;
        }
    }
}
