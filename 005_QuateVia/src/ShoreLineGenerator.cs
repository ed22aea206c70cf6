/*
 * An empty component marked to run in edit mode; it has no fields or behaviour.
 */
using QuateVia;
using UnityEngine;

[ExecuteInEditMode]
public class ShoreLineGenerator : MonoBehaviour
{
}
