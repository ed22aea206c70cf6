/*
 * Loads the sprite named by filename from Resources into this object's Image on Awake. A missing
 * sprite only logs and leaves the Image as it was.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class LoadTitleLogoSprite : MonoBehaviour
    {
        public string filename = "logo_wide";
        public bool replaceImage = false;
        void Awake()
        {
            Sprite image = Resources.Load<Sprite>(filename);

            if (image != null)
            {
                GetComponent<Image>().sprite = image;
            }
            else
            {
                Debug.Log("TitleSprite not found?!");
            }
        }
    }
}
