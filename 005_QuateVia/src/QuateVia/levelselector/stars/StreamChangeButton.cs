/*
 * Steps the star level selector to the neighbouring stream. On enable it finds the current
 * stream's position in the stream name list and hides itself when there is no neighbour in its
 * direction. Otherwise it labels itself with that neighbour's name, which a click then opens.
 */
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars
{
    public class StreamChangeButton : MonoBehaviour
    {
        /// <summary>
        /// Chooses the direction: true points at the stream before the current one, false at the
        /// one after.
        /// </summary>
        public bool previous;
        public TMPro.TextMeshProUGUI buttonText;
        string streamName;
        public GameObject tutorialArrow;
        
        private void OnEnable()
        {
            Init();
        }


        public void Init()
        {
            var names = GameLevels.Instance.GetStreamNamesList();
            // IndexOf gives -1 when the current stream name is not in the list, and the button
            // then hides.
            int index = names.IndexOf(StarsLevelSelector.currentStreamName);

            if (index < 0)
            {
                this.gameObject.SetActive(false);
                return;
            }

            if (previous)
            {
                if (index <= 0)
                {
                    this.gameObject.SetActive(false);
                }
                else
                {
                    streamName = names[index - 1];
                }
            }
            else
            {
                // For names A, B, C with current B, the button targets C; with current C the index
                // 2 equals Count - 1 and the button hides.
                if (index >= names.Count - 1)
                {
                    this.gameObject.SetActive(false);
                }
                else
                {
                    streamName = names[index + 1];

                    // This becomes true as soon as any level of the next stream has at least one
                    // recorded try. So the tutorial arrow shows only when no level there has been
                    // tried and the button can be pressed.
                    bool isFirstTime = false;
                    GameLevelStream stream = GameLevels.Instance.GetStream(streamName);
                    for (int i = 0; i < stream.streamLevels.Count; i++)
                    {
                        if (PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(stream.streamLevels[i].FullName) > 0)
                        {
                            isFirstTime = true;
                            break;
                        }
                    }

                    tutorialArrow.SetActive(!isFirstTime && GetComponent<UnityEngine.UI.Button>().interactable);
                }
            }

            buttonText.text = streamName;
        }

        public void OnClick()
        {
            // Looks the stream up by the name stored in Init, so Init must have found a neighbour
            // first.
            GameModule.FindModule<StarsLevelSelector>().ShowStreamLevels(GameLevels.Instance.GetStream(streamName));
        }
    }
}
