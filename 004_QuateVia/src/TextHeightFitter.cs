/*
 * Every frame, sets the layout element's preferred height to the text's preferred height plus 2,
 * capped at maxHeight.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TextHeightFitter : MonoBehaviour
{
    public TextMeshProUGUI tmp;
    public LayoutElement layoutElement;
    public float maxHeight = 600; // Sets the maximum height

    void Update()
    {
        UpdateLayoutSize();
    }

    private void UpdateLayoutSize()
    {
        float preferredHeight = Mathf.Min(maxHeight, tmp.preferredHeight + 2f); // Clamps output with the set max value
        // minHeight wins over the cap when it is larger; text wanting 700 gets 600 under the
        // default cap.
        layoutElement.preferredHeight = Mathf.Max(layoutElement.minHeight, preferredHeight);
    }
}
