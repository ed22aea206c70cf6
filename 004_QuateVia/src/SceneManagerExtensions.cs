/*
 * Scene helpers: a check that a scene is both valid and loaded, and a search that returns the
 * first component of type T found from the scene's roots in order. Each root is searched itself
 * before its children, inactive objects included. A shared static list receives the roots and is
 * cleared on every call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SceneManagerExtensions {
    public static bool IsValidAndLoaded(this Scene scene) {
        return scene.isLoaded && scene.IsValid();
    }

    private static List<GameObject> tmpList = new List<GameObject>();

    public static T GetComponentInScene<T>(this Scene scene) where T : Component {
        if (!scene.IsValidAndLoaded()) {
            return default(T);
        }

        tmpList.Clear();
        scene.GetRootGameObjects(tmpList);
        if (tmpList == null || tmpList.Count <= 0) {
            return default(T);
        }

        foreach (GameObject rootObject in tmpList) {
            T component = rootObject.GetComponentInChildrenRecursive<T>();
            if (component != null) {
                return component;
            }
        }
        return default(T);
    }
}
