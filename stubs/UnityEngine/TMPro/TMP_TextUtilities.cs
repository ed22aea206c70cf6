// Stand-in for TextMesh Pro's TMP_TextUtilities: hit tests of a screen position against the character
// boxes of the text info, projected to the screen through the camera (none for an overlay canvas).
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                var link = info.linkInfo[i];
                for (int j = 0; j < link.linkTextLength; j++)
                    if (ScreenDistance(text, info.characterInfo[link.linkTextfirstCharacterIndex + j], position, camera) == 0f) return i;
            }
            return -1;
        }

        public static int FindNearestWord(TMP_Text text, Vector3 position, Camera camera)
        {
            var info = text.textInfo;
            float nearest = float.PositiveInfinity;
            int result = -1;
            for (int i = 0; i < info.wordCount; i++)
            {
                var word = info.wordInfo[i];
                for (int j = word.firstCharacterIndex; j <= word.lastCharacterIndex; j++)
                {
                    float distance = ScreenDistance(text, info.characterInfo[j], position, camera);
                    if (distance == 0f) return i;
                    if (distance < nearest) { nearest = distance; result = i; }
                }
            }
            return result;
        }

        // squared distance from the position to the character's box on the screen, 0 inside it
        static float ScreenDistance(TMP_Text text, TMP_CharacterInfo character, Vector3 position, Camera camera)
        {
            Vector2 a = ToScreen(text, character.bottomLeft, camera), b = ToScreen(text, character.topRight, camera);
            float dx = Mathf.Max(Mathf.Min(a.x, b.x) - position.x, 0f, position.x - Mathf.Max(a.x, b.x));
            float dy = Mathf.Max(Mathf.Min(a.y, b.y) - position.y, 0f, position.y - Mathf.Max(a.y, b.y));
            return dx * dx + dy * dy;
        }

        static Vector2 ToScreen(TMP_Text text, Vector3 local, Camera camera)
        {
            Vector3 world = text.transform.TransformPoint(local);
            return camera == null ? (Vector2)world : (Vector2)camera.WorldToScreenPoint(world);
        }
    }
}
