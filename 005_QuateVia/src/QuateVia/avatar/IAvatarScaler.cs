/*
 * Told while a timed avatar scaling runs: may change the scale asked for a body part (returning
 * false to refuse it), and is told when the scaling ends.
 */
using UnityEngine;

namespace QuateVia.avatar
{
	public interface IAvatarScaler
	{
		bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart);
		void OnAvatarScaleFinished();
	}
}
