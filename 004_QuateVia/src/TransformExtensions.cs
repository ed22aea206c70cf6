/*
 * Searches a transform hierarchy depth-first by name, checking each node before its children in
 * index order, so the first match in that order wins. A separate search walks up the parent chain
 * for a component. The name searches differ only in how names are compared and in whether inactive
 * first-level children are skipped. Every search returns null when nothing matches.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static Transform FindApproximateInChildren(this Transform root, string name)
    {
        // Substring match with both sides lowered, so "btn" finds "PlayBtn"; an empty name matches
        // the root at once, since every string contains the empty string.
        if (root.name.ToLowerInvariant().Contains(name.ToLowerInvariant()))
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindApproximateInChildren(root.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    public static Transform FindTransformInChildren(this Transform parent, string name)
    {
        // Exact, case-sensitive comparison of the whole name.
        if (parent.name.Equals(name))
        {
            return parent;
        }

        for (int i = 0, c = parent.childCount; i < c; i++)
        {
            Transform found = FindTransformInChildren(parent.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    public static Transform FindTransformInChildrenIgnoreCase(this Transform parent, string name)
    {
        if (parent.name.EqualsIgnoreCase(name))
        {
            return parent;
        }

        for (int i = 0, c = parent.childCount; i < c; i++)
        {
            Transform found = FindTransformInChildrenIgnoreCase(parent.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    public static Transform FindOnlyActive(this Transform parent, string name)
    {
        // The parent itself can match even when it is inactive.
        if (parent.name.Equals(name)) return parent;

        for (int i = 0, childCount = parent.childCount; i < childCount; i++)
        {
            var child = parent.GetChild(i);
            // Only direct children are checked for activeInHierarchy; below them
            // FindTransformInChildren searches inactive descendants too.
            if (child.gameObject.activeInHierarchy) // not ideal, but it's not much of overhead
            {
                Transform found = child.FindTransformInChildren(name);
                if (found != null) return found;
            }
        }

        return null;
    }

    public static T GetComponentUpwards<T>(this Transform transform) where T : Component
    {
        if (transform == null)
            return null;

        var component = transform.GetComponent<T>();
        if (component != null)
            return component;

        if (transform.parent == null)
            return null;

        // Recursion climbs one parent per call and returns null once the top of the hierarchy is
        // passed without a match.
        return transform.parent.GetComponentUpwards<T>();
    }
}
