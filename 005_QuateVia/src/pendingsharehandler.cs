/*
 * A MonoBehaviour whose Start and Update bodies are empty.
 */
using UnityEngine;

//handles shares from other players & groups that are waiting to be accepted 
public class PendingShareHandler : MonoBehaviour
{
	void Start () 
	{
	}
	
	void Update () 
	{
	}
}
