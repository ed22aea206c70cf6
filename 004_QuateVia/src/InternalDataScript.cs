/*
 * Per-object store of arbitrary values keyed by string, used through the GetInternalData and
 * SetInternalData extensions; a missing key reads as null and setting an existing key overwrites
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class InternalDataScript : MonoBehaviour {
    private Dictionary<string, object> storedData;

    void Awake() {
        storedData = new Dictionary<string, object>();
    }

    internal object GetInternalData(string name) {
        if (storedData.ContainsKey(name)) {
            return storedData[name];
        } else {
            return null;
        }
    }

    internal void SetInternalData(string name, object data) {
        storedData[name] = data;
    }
}
