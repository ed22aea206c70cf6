/*
 * Component that stores the TrialItem a trial object represents; BaseTrialObject gets or adds it
 * on demand.
 */
using QuateVia.adaptation;
using UnityEngine;

public class ItemHolder : MonoBehaviour
{
    /// <summary> This is the trial item that the trial object is representing. </summary>
    public TrialItem item;
}
