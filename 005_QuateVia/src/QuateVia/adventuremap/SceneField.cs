/*
 * A scene named in an asset (MapScenes); reads as the scene's name.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [Serializable]
    public class SceneField
    {
        [SerializeField]
        private string sceneName;

        public SceneField(string sceneName)
        {
            this.sceneName = sceneName;
        }

        public static implicit operator string(SceneField sceneField)
        {
            return sceneField != null ? sceneField.sceneName : null;
        }

        public override string ToString()
        {
            return sceneName;
        }
    }
}
