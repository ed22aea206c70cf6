/*
 * Abstract MonoBehaviour base giving each derived component an integer prefabID.
 */
using UnityEngine;

public abstract class MappedPrefab : MonoBehaviour
{
	public int prefabID;
}
