/*
 * Abstract component base with no members of its own.
 */
using UnityEngine;

public abstract class ItemHighlighter : MonoBehaviour
{
}
