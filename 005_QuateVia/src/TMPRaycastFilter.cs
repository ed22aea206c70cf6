/*
 * Lets a TextMeshPro text take raycasts only where a point falls inside the box of a rendered
 * line, so clicks between lines or beside short lines reach whatever lies beneath.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMPRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
    private TextMeshProUGUI tmpText;
    private Camera mainCam;

    void Awake()
    {
        tmpText = GetComponent<TextMeshProUGUI>();
    }

    void Start()
    {
        mainCam = Camera.main;
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        TMP_TextInfo textInfo = tmpText.textInfo;

        for (int i = 0; i < textInfo.lineCount; i++)
        {
            TMP_LineInfo lineInfo = textInfo.lineInfo[i];

            // Skips lines holding only a newline, lines past maxVisibleLines, and, in Page
            // overflow mode, lines not on the shown page; pageNumber counts from zero and
            // pageToDisplay from one, hence the +1.
            if ((lineInfo.characterCount == 1 && textInfo.characterInfo[lineInfo.firstCharacterIndex].character == '\n') ||
                i >= tmpText.maxVisibleLines ||
                (tmpText.overflowMode == TextOverflowModes.Page &&
                textInfo.characterInfo[lineInfo.firstCharacterIndex].pageNumber + 1 != tmpText.pageToDisplay))
                continue;

            float ascender = lineInfo.ascender;
            float descender = lineInfo.descender;

            // Each line's box runs from its first character's left edge to its last character's
            // right edge and from descender to ascender, turned from local into world space.
            Vector3 p1 = tmpText.transform.TransformPoint(new Vector3(
                textInfo.characterInfo[lineInfo.firstCharacterIndex].bottomLeft.x, descender, 0f));
            Vector3 p2 = tmpText.transform.TransformPoint(new Vector3(
                textInfo.characterInfo[lineInfo.lastCharacterIndex].topRight.x, ascender, 0f));

            Vector3 worldMousePos;
            // Uses the main camera cached in Start when the event system gives no camera.
            if (eventCamera != null)
            {
                worldMousePos = eventCamera.ScreenToWorldPoint(screenPoint);
            }
            else
            {
                worldMousePos = mainCam.ScreenToWorldPoint(screenPoint);
            }

            if (worldMousePos.x >= p1.x && worldMousePos.x <= p2.x &&
                worldMousePos.y >= p1.y && worldMousePos.y <= p2.y)
                return true;
        }
        return false;
    }
}
