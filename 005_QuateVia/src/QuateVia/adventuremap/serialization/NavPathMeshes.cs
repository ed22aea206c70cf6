/*
 * Keeps a list of Mesh references in a ScriptableObject asset so they persist with the project.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// Meshes for a single adventure map
    /// </summary>
    public class NavPathMeshes : ScriptableObject
    {
        
        public List<Mesh> meshes;
    }

}
