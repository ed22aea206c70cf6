/*
 * Holds a list of named string variables shared by the whole map, reached through a singleton that
 * attaches itself to the AdventureMap object on first use; lookups are linear and ignore case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Quest variables that are universally accessible
    /// </summary>
    public class GlobalQuestVariables : MonoBehaviour
    {
        [SerializeField]
        private List<MapVar> globalVariables;
        
        #region Singleton

        private static GlobalQuestVariables _instance;

        /// <summary>
        /// Global quest variables of the Adventure Map. Should never be null, since this component is
        /// added at runtime when the instance is accessed for the first time.
        /// </summary>
        public static GlobalQuestVariables Instance
        {
            get
            {
                if (!HasInstance)
                {
                    try
                    {
                        var go = AdventureMap.Instance.gameObject;
                        // AddComponent runs Awake, which stores the instance; if
                        // AdventureMap.Instance fails, the error is logged and null is returned.
                        _instance = go.AddComponent<GlobalQuestVariables>();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Failed to create GlobalQuestVariables-instance!");
                        Debug.LogException(e);
                    }
                }
                return _instance;
            }
        }

        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        private void Awake()
        {
            // The most recently awakened component becomes the instance.
            _instance = this;
            if (globalVariables == null)
            {
                globalVariables = new List<MapVar>();
            }
        }

        private void OnDestroy()
        {
            // Only the current instance clears the field, so destroying a stray copy leaves it
            // intact.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        #endregion
        
        public MapVar GetVar(string var)
        {
            foreach (var val in globalVariables)
            {
                // The first match wins and case is ignored: "Level" finds a var named "level",
                // though MapVar.Equals compares names exactly.
                if (val.name.EqualsIgnoreCase(var)) return val;
            }
            return null;
        }

        public void SetVar(string var, string value, bool addVarIfMissing = false)
        {
            var mapVar = GetVar(var);
            if (mapVar == null)
            {
                // Unknown names are refused with an error unless addVarIfMissing is set; an
                // existing var is overwritten, never duplicated.
                if (!addVarIfMissing) {
                    Debug.LogError("Invalid global variable '"+var+"', cannot set to it '"+value+"'");
                    return;
                }
                mapVar = new MapVar(var, value);
                globalVariables.Add(mapVar);
            }
            else {
                mapVar.value = value;
            }
        }
    }
}
