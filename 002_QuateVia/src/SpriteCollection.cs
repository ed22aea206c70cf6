/*
 * A ScriptableObject asset that holds a list of sprites and looks them up by name, ignoring case.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A simple asset for containing multiple sprites.
/// </summary>
[CreateAssetMenu]
public class SpriteCollection : ScriptableObject
{
    public List<Sprite> sprites;

    public Sprite FindSprite (string name)
    {
        // A null or empty list returns null, just as a name with no match does.
        if (sprites == null || sprites.Count <= 0)
        {
            return null;
        }

        // The first sprite whose name matches is returned, so later sprites with the same name are
        // never reached.
        foreach (Sprite sprite in sprites)
        {
            if (sprite.name.EqualsIgnoreCase(name))
            {
                return sprite;
            }
        }
        return null;
    }
}
