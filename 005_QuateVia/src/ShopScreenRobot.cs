/*
 * Automated tester for the shop. Once enabled, it waits for shop cards to load, then keeps
 * clicking random clickables at random intervals of up to half a second while the component stays
 * enabled.
 */
using UnityEngine;
using System.Collections;

public class ShopScreenRobot : Robot {

    public ShopScreen shop;

	public void OnEnable ()
    {
        StartCoroutine(RunRobot());
    }

    IEnumerator WaitForInventoryToLoad()
    {
        if (shop.cardSelector.ShopCards.currentCards == null ||
            shop.cardSelector.ShopCards.currentCards.Count == 0)
        {
            bool readyToShop = false;

            // The listener is never removed and only flips a local flag. The wait gives up after
            // about 100 frames, and RunRobot goes on clicking either way.
            shop.cardSelector.ShopCards.ShopCardsChangedListeners += delegate (System.Collections.Generic.List<ShopCard> cards)
            {
                readyToShop = true;
            };

            long loopLimit = 0;

            // Wait until the shop inventory has loaded, or 100 iterations
            while (readyToShop == false)
            {
                if (loopLimit++ > 100)
                {
                    Debug.LogError("Shop inventory loading timed out.");
                    yield break;
                }

                yield return null;
            }

        }
    }

	public IEnumerator RunRobot () 
    {
        yield return StartCoroutine(WaitForInventoryToLoad());

        while (enabled)
        {
            ClickRandomClickable();

            // About one click in ten is followed by a second one on the next frame.
            if (Random.Range(0f, 1f) < 0.1f) // it's natural to doubleclick sometimes!
            {
                yield return null;
                ClickRandomClickable();
            }

            yield return new WaitForSeconds(Random.Range(0f, 0.5f));
        }
	}
}
