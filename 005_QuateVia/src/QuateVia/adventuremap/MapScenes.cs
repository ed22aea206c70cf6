/*
 * The asset that lists the adventure map scenes. SceneAssets are the maps the player travels
 * through in turn; otherSceneAssets are maps reached only when asked for by name (an override or a
 * saved state), so AllSceneAssets and HasScene know both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class MapScenes : ScriptableObject
    {
        [SerializeField]
        private List<SceneField> sceneAssets = new List<SceneField>();

        [SerializeField]
        private List<SceneField> otherSceneAssets = new List<SceneField>();

        public List<SceneField> SceneAssets
        {
            get { return sceneAssets; }
        }

        public List<SceneField> AllSceneAssets
        {
            get
            {
                List<SceneField> all = new List<SceneField>(sceneAssets);
                all.AddRange(otherSceneAssets);
                return all;
            }
        }

        /// <summary>
        /// Scene names compare without case, as ChooseNextMap matches them.
        /// </summary>
        public bool HasScene(string sceneName)
        {
            return AllSceneAssets.Exists(s => string.Equals((string)s, sceneName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
