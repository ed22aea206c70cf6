/*
 * Lets AvatarSlot keys be compared with == and hashed by their integer value in dictionaries and
 * sets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
	public struct AvatarSlotComparer : IEqualityComparer<AvatarSlot>
	{
	    public bool Equals(AvatarSlot x, AvatarSlot y)
	    {
			return x == y;
	    }

	    public int GetHashCode(AvatarSlot obj)
	    {
			return (int)obj;
	    }
	}
}
