/*
 * Static helpers that set the scene background, either as the main camera's colour or as a sprite
 * on one tagged object. That object is created on first use and later reused and re-enabled.
 * SelectBackground reads a setting string: empty gives gray, "RGB:r,g,b" gives a colour, and
 * anything else is a sprite resource path. A missing sprite falls back to one of two gradient
 * prefabs, chosen by Ekapeli.Elsano.
 */
using System;
using UnityEngine;

/**
 * This class handles assigning backgrounds for the environment.
 */

namespace QuateVia.ingame
{
    public class BackgroundSelector
    {

        public static void SetDefaultBackgroundColor()
        {
            // Load prefab from resources:
            // Assets/Resources/DefaultBackgrounds/
            if (Ekapeli.Elsano)
            {
                GameObject.Instantiate(Resources.Load("DefaultBackgrounds/BlueGradientBackground"));
            }
            else
            {
                GameObject.Instantiate(Resources.Load("DefaultBackgrounds/YellowGradientBackground"));
            }
        }

        public static void SetBackgroundColor(Color c)
        {
            // The sprite is hidden first so the camera colour is what shows.
            ResetBackground();

            Camera.main.backgroundColor = c;
        }

        public static void SetBackgroundSprite(Sprite sprite)
        {
            if (sprite == null)
            {
                ResetBackground();
                SetDefaultBackgroundColor();
                return;
            }

            // Giving the created object this tag lets later calls find and reuse it instead of
            // making another.
            GameObject backgrounds = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
            if (backgrounds == null)
            {
                backgrounds = new GameObject("Background");
                backgrounds.layer = LayerMask.NameToLayer("Background Image");
                backgrounds.tag = "TAG_BACKGROUNDIMAGE";
                // Placed at z = 5 on the Background Image layer.
                backgrounds.transform.position = Vector3.forward * 5;
                SpriteRenderer renderer = backgrounds.AddComponent<SpriteRenderer>();
                renderer.sprite = sprite;

                // Adjust background geometry for screen ratio
                backgrounds.AddComponent<ModuleBackground>();
            }
            else
            {
                SpriteRenderer renderer = backgrounds.GetComponent<SpriteRenderer>();
                renderer.sprite = sprite;
                renderer.enabled = true;
                // The existing object is refitted after the sprite change; a new object gets
                // ModuleBackground added instead.
                backgrounds.GetComponent<ModuleBackground>().AdjustBackground();
            }
        }

        public static void SetBackgroundSprite(string spriteResPath)
        {
            Sprite sprite = ResourceList.Instance.GetSprite(spriteResPath);
            if (sprite == null)
            {
                Debug.LogWarning("Could not load background " + spriteResPath);
            }
            // A missing sprite is still passed on as null, which leads to the default gradient.
            SetBackgroundSprite(sprite);
        }

        private static void ResetBackground()
        {
            // hide the current background image, if any
            GameObject backgrounds = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
            if (backgrounds != null)
            {
                SpriteRenderer renderer = backgrounds.GetComponent<SpriteRenderer>();
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }

        public static void SelectBackground(string background)
        {
            if (background == null || background.Length <= 0)
            {
                // means there's no game over background - use plain color instead.
                SetBackgroundColor(Color.gray);

            }
            else if (background.StartsWith("RGB:"))
            {
                // For example, "RGB:255,128,0" gives (1, 0.502, 0). Fewer than three parts, or
                // parts that are not numbers, fall back to gray.
                string[] rgbs = background.Substring(background.IndexOf(":") + 1).Split(',');
                Color c;
                try
                {
                    c = new Color(Int32.Parse(rgbs[0]) / 255f, Int32.Parse(rgbs[1]) / 255f, Int32.Parse(rgbs[2]) / 255f);
                }
                catch (Exception)
                {
                    c = Color.gray;
                }
                SetBackgroundColor(c);
            }
            else
            {
                // old setting, assume sprite resource referencing
                SetBackgroundSprite(background);
            }
        }

        public static void GenerateBackground()
        {
            string[] backgrounds = { "Field", "HauntedHouse", "Hills", "Island", "Nature" };
            // Random.Range with int bounds excludes the upper bound, so the index is 0 to 4.
            SetBackgroundSprite("Backgrounds/" + backgrounds[UnityEngine.Random.Range(0, backgrounds.Length)]);
        }
    }
}
