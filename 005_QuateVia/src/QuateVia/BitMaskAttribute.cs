/*
 * Marks a [Flags] enum field so that the inspector edits it as a set of check boxes.
 */
using UnityEngine;

namespace QuateVia
{
	public class BitMaskAttribute : PropertyAttribute
	{
	}
}
