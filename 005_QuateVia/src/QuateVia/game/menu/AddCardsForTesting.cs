/*
 * Declares an empty component that has no fields or behaviour.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.game.menu
{
    public class AddCardsForTesting : MonoBehaviour
    {
    }
}
