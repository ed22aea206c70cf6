/*
 * Makes the shop avatar react to the card selector: selecting a card points its gaze at that card,
 * and buying one fires the CatchCard animation trigger. Subscriptions follow OnEnable and
 * OnDisable, and the components and cameras are cached in Start.
 */
using UnityEngine;
using QuateVia;
using QuateVia.avatar;
using QuateVia.game;

public class ShopScreenAvatar : MonoBehaviour
{
    public ShowCardSelector cardSelector;

    private Animator animator;
    private AvatarAnimationAdjuster avatarAnims;
    private Camera guiCam;
    private Camera mainCam;

    void Start()
    {
        animator = GetComponent<PlayerAvatar>().GetAnimator();

        avatarAnims = GetComponent<AvatarAnimationAdjuster>();
        guiCam = Game.GetGUICamera();
        mainCam = Camera.main;
    }

    void OnEnable()
    {
        cardSelector.CardBoughtListeners += CardBought;
        cardSelector.CardSelectedListeners += CardSelected;
    }

    void OnDisable()
    {
        cardSelector.CardBoughtListeners -= CardBought;
        cardSelector.CardSelectedListeners -= CardSelected;
    }

    /// <summary>
    /// The card's GUI-camera position becomes a viewport point. It is projected into the world
    /// through the main camera at a depth of minus that camera's z, then given the avatar's z so it
    /// differs only in x and y.
    /// </summary>
    void CardSelected(ShopCard card)
    {
        if (avatarAnims != null)
        {
            // Calculate where the given shopping card is located on screen.
            Vector3 viewportPos = guiCam.WorldToViewportPoint(card.transform.position);
            viewportPos.z = -mainCam.transform.position.z;

            // Make the point a position in the world where the avatar should look at.
            Vector3 point = mainCam.ViewportToWorldPoint(viewportPos);
            point.z = transform.position.z; // Level with avatar.

            avatarAnims.NextLookAtPosition = point;
        }
    }

    void CardBought(ShopCard card)
    {
        animator.ResetTrigger("CatchCard");
        animator.SetTrigger("CatchCard");
    }
}
