/*
 * A reward module that makes the avatar dance and launches fifty lit rockets one second apart from
 * fireworkParent, at heights of 7 to 10. After another 3 s it exits to the next module.
 */
using QuateVia;
using QuateVia.avatar;
using QuateVia.ingame;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;

public class FireworksReward : GameModule
{
    public GameObject fireworkPrefab;
    public Transform fireworkParent;
    public TMP_Text text;

    private void Start()
    {
        StartCoroutine(FireworksRoutine());

        GameObject avatar = PlayerAvatar.FindActivePlayerAvatar();
        if (avatar != null)
        {
            var anim = avatar.GetComponentInChildren<Animator>();
            anim.SetBool("Dance", true);
        }
    }

    System.Collections.IEnumerator FireworksRoutine()
    {
        var wait = new WaitForSeconds(1f);
        for (int i = 0; i < 50; ++i)
        {
	        Firework f = ObjectPool.Spawn(fireworkPrefab, fireworkParent, Vector3.zero).GetComponent<Firework>();
	        if (f != null)
	        {
		        f.Shoot(Random.Range(7f, 10f));
	        }

	        yield return wait;
        }

        yield return new WaitForSeconds(3f);

	    ExitModule();
    }

    public override bool ExitModule()
    {
        // Stops every GoKitLite tween, including rockets still in flight.
        if (GoKitLite.HasInstance)
            GoKitLite.instance.stopAllTweens(false);

        // Stopping coroutines first means an early ExitModule call keeps the routine from reaching
        // its own ExitModule later.
        StopAllCoroutines();
        GameHandler.Instance.StartNextModule();
        return true;
    }
}
