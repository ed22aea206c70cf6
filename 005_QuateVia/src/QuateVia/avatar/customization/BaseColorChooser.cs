/*
 * Builds a row of colour buttons for one avatar attribute and keeps one highlight on the chosen
 * button. Subclasses supply the colour IDs, write the chosen ID into the avatar settings and
 * report the current ID. This base class tints each button through ColorsMap, rebuilds the row on
 * Start and on every later enable, and applies the preselected colour at once.
 * ColorSelectionButton calls SetColor and SetSelected when clicked.
 */
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar.customization
{
    public abstract class BaseColorChooser : MonoBehaviour
    {
        [HideInInspector] public PlayerAvatar avatar;

        /// <summary>
        /// This single highlight object is reparented onto whichever button is selected.
        /// </summary>
        public Transform selectionHighlight;

        public GameObject colorChooseButtonPrefab;

        public RectTransform colorsHolder;

        protected int lastUnlockedColors = 0;

        private bool started = false;

        /// <summary>
        /// This is passed to GetColors, and Start falls back to the current player when nothing has
        /// set it.
        /// </summary>
        public Player playerData { get; set; }

        public abstract List<int> GetColors(Player player);

        public abstract void SetColor(int color);

        protected abstract int GetDefaultColor();

        private void Start()
        {
            if (avatar == null) { Debug.LogWarning("No avatar set"); }

            if (playerData == null)
            {
                playerData = PlayerHandler.CurrentPlayer;
            }

            started = true;
            CreateColors(GetColors(playerData));
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on the first enable, so this flag delays the first build
            // until Start has settled avatar and playerData.
            if (started)
            {
                CreateColors(GetColors(playerData));
            }
        }

        private void CreateColors(List<int> colors)
        {
            // The highlight is parked under the chooser first so it is not destroyed along with
            // the old buttons.
            SetSelected(null);
            // remove existing buttons
            if (colorsHolder.transform.childCount > 0)
            {
                for (int i = colorsHolder.transform.childCount - 1; i >= 0; --i)
                {
                    Destroy(colorsHolder.transform.GetChild(i).gameObject);
                }
            }

            // The list must not be empty, because its first entry is the starting selection when
            // there is no avatar.
            var currentColorId = colors[0];

            if (avatar != null)
            {
                currentColorId = GetDefaultColor();
            }

            Transform selected = null;
            for (int i = 0; i < colors.Count; i++)
            {
                var go = GameObject.Instantiate(colorChooseButtonPrefab);
                go.name = "Color_" + i;
                go.transform.SetParent(colorsHolder, false);

                var renderer = go.GetComponent<Image>();
                var id = colors[i];
                var color = ColorsMap.Instance.GetColor(id);
                go.GetComponent<ColorSelectionButton>().ColorID = id;
                renderer.color = color;

                if (currentColorId == id)
                {
                    selected = go.transform;
                }

                // Each of n buttons gets probability 1/n, so 8 colours give 0.125 each.
                go.AddOrGetComponent<TestRobotClickable>().ClickProbability = 1f / colors.Count; // appx get all
            }

            if (selected == null)
            {
                Debug.LogWarning("Could not find current color ID " + currentColorId);
                selected = colorsHolder.GetChild(colorsHolder.childCount - colors.Count);
            }

            SetSelected(selected);
            var buttonComponent = selected.GetComponent<ColorSelectionButton>();

            // Applying the highlighted ID keeps the avatar settings in step with the row,
            // including when the first button was taken as a fallback.
            if (buttonComponent != null)
            {
                SetColor(buttonComponent.ColorID);
            }
        }

        public void SetSelected(Transform t)
        {
            if (t == null)
            {
                selectionHighlight.SetParent(transform, false);
                selectionHighlight.gameObject.SetActive(false);
                return;
            }

            selectionHighlight.gameObject.SetActive(true);
            selectionHighlight.SetParent(t, false);

            // update mask
            var graphic = selectionHighlight.GetComponent<Graphic>();
            // Toggling the graphic off and on makes it recompute its masking under the new parent.
            graphic.enabled = false;
            graphic.enabled = true;
        }
    }
}
