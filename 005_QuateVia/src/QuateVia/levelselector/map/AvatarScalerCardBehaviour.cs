/*
 * Map card that attaches a TimedAvatarScaler to the game object to multiply a body part's scale
 * for a while. It can be used only when no such scaler exists anywhere in the scene.
 */
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.levelselector.map
{
/// <summary>
/// Behaviour that scales the pets or the CC avatar to the targeted size for the targeted time.
/// </summary>
public class AvatarScalerCardBehaviour : BaseMapCardBehaviour
{
    public AvatarBodyPart targetBodyPart;

	public Vector3 targetScaleMul = new Vector3(2, 2, 2);
	public float durationInMinutes = 0.5f;
	public float transitionDuration = 1.5f;
	
	public override bool CanUse()
	{
		if (FindObjectOfType<TimedAvatarScaler>())
			return false;

		return true;
    }

	public override bool Use()
	{
		var result = CanUse();

        if (result)
		{
			var scaler = Game.Instance.gameObject.AddComponent<TimedAvatarScaler>();
			scaler.StartScaler(targetScaleMul, durationInMinutes, targetBodyPart, transitionDuration);
		}

		return result;
	}
}
}
