/*
 * Puts the title logo from the Resources prefab "TitleSprite" onto this object on Awake. It either
 * keeps the instance as a child, or, with replaceImage, copies the sprite of the prefab's first
 * child Image into this object's Image and destroys the instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class LoadTitleLogo : MonoBehaviour
    {
        public bool replaceImage = false;
        void Awake()
        {
            GameObject prefab = Resources.Load("TitleSprite") as GameObject;

            if (prefab != null)
            {
                GameObject logo = Instantiate(prefab);
                if (!replaceImage)
                {
                    logo.transform.SetParent(transform, false);
                }
                else
                {
                    GetComponent<Image>().sprite = logo.GetComponentInChildren<Image>().sprite;
                    DestroyImmediate(logo);
                }
            }
            else
            {
                Debug.Log("TitleSprite not found?!");
            }
        }
    }
}
