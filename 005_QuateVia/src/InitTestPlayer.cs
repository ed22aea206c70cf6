/*
 * Switches PlayerHandler to the test player as soon as this object awakens.
 */
using UnityEngine;
using QuateVia.player;

/**
 * Sets test player uid. Test player is used when player ends in a results scene. 
 */
public class InitTestPlayer : MonoBehaviour
{
    private void Awake()
    {
        PlayerHandler.SetTestPlayer();
    }
}
