/*
 * Holds the list of level sets and finds the default level set's name by loading this asset from
 * Resources.
 */
using UnityEngine;


//this is created on build time with a script
//contains references to all levelsets
[CreateAssetMenu]
public class LevelSetAsset : ScriptableObject
{
    public const string LEVEL_SETS_RESOURCE = "LevelSets";

    public LevelSet[] levelSets;

    public static string GetDefaultLevelSetName()
    {
        LevelSetAsset levelsetAsset = Resources.Load<LevelSetAsset>(LevelSetAsset.LEVEL_SETS_RESOURCE);
        if (levelsetAsset != null)
        {
            // The default is the levels file of the first level set in the array.
            return levelsetAsset.levelSets[0].levelsFile.name;
        }

        // Null means no asset of this name was found in Resources.
        return null;
    }
}
