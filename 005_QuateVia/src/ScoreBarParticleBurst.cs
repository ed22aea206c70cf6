/*
 * Emits score bar particles: a 30-particle burst for WRONG, or one highlight particle plus a
 * 30-particle burst for any other type.
 */
using UnityEngine;

public class ScoreBarParticleBurst : MonoBehaviour
{
	public ParticleSystem correctBurstParticles;
	public ParticleSystem correctHighlightParticles;
	public ParticleSystem wrongBurstParticles;

	internal void Burst(Highlight.HighlightType type)
	{
		if (type == Highlight.HighlightType.WRONG)
		{
			wrongBurstParticles.Emit(30);
		}
		else
		{
			correctHighlightParticles.Emit(1);
			correctBurstParticles.Emit(30);
		}
	}
}
