/*
 * Asset base holding the model prefab and its animator Avatar.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public abstract class BaseAvatarResources : ScriptableObject
    {
        public GameObject modelPrefab;
        public Avatar animatorAvatar;
    }
}
