/*
 * Event registration that adds a handler only once: registering a handler that is already in the
 * invocation list leaves the list as it is.
 */
using System;

namespace QuateVia
{
	public static class DelegateHelper
	{
		public static T RegisterEvent<T>(T existing, T added) where T : Delegate
		{
			if (added == null)
			{
				return existing;
			}
			if (existing != null && Array.IndexOf(existing.GetInvocationList(), added) >= 0)
			{
				return existing;
			}
			return (T) Delegate.Combine(existing, added);
		}
	}
}
