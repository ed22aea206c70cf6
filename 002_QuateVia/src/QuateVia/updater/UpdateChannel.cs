/*
 * Update channels. Stable is zero, so it is the default value.
 */
using UnityEngine;

namespace QuateVia.updater
{
	public enum UpdateChannel
	{
		stable,
		beta,
		test,
	}
}
