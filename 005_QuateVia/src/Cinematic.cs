/*
 * Base component holding a delegate field for a cinematic-end callback.
 */
using UnityEngine;

public class Cinematic : MonoBehaviour
{

    public delegate void CinematicEnded();

    protected Cinematic.CinematicEnded cinematicEndListener;
}
