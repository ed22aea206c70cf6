/*
 * Tags an object with integer from and to values set in the Inspector; it has no behaviour.
 */
using UnityEngine;

public class MapPathID : MonoBehaviour
{
    public int from, to;
}
