/*
 * Plays a star rating: it shows max star slots, dissolves the unearned ones and bounces the earned
 * ones in turn with a rising chime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarsAnim : MonoBehaviour
{
    [SerializeField]
    GameObject[] stars;
    [SerializeField]
    AudioSource audioSource;

    public IEnumerator GiveStars(int count, int max)
    {
        for (int i = 0; i < stars.Length; i++)
        {
	        // Visibility is set on each star's parent, which also carries the Animation played
	        // below; max must not exceed the stars array.
	        stars[i].transform.parent.gameObject.SetActive(i < max);
        }

        for (int i = 0; i < max; i++)
        {
	        stars[i].GetComponent<Dissolve>().Reset();
	        stars[i].transform.rotation = Quaternion.identity;
        }

        var wait = new WaitForSeconds(0.5f);


        yield return wait;

        for (int i = count; i < max; i++)
        {
            var star = stars[i].GetComponent<Dissolve>();
            star.time = 3f;
            star.dissolving = true;
        }

        for (int i = 0; i < count && i < max; i++)
        {
            stars[i].GetComponentInParent<Animation>().Play();
            yield return wait;
            // Pitch rises 0.1 per star, so three earned stars play at 1.0, 1.1 and 1.2, each half
            // a second after its animation starts.
            audioSource.pitch = 1f + i * 0.1f;
            audioSource.Play();
        }
    }
}
