/*
 * Picks random ints, floats and bools, either from Unity's global Random or from a given
 * MersenneTwister so results can repeat.
 */
using UnityEngine;

public static class RandRange
{
	public static int RandInt(int low, int high)
	{
		return Random.Range(low, high);
	}

	public static int RandInt(MersenneTwister presetRandom, int low, int high)
	{
		int range = high - low;
		if (range == 0)
		{
			return low;
		}
		// High is exclusive; low 3, high 7, draw 10 gives 3 + 10 % 4 = 5.
		return (int)(low + presetRandom.genrand_int32() % range);
	}

	public static float RandFloat(float low, float high)
	{
		return Random.Range(low, high);
	}

	public static float RandFloat(MersenneTwister presetRandom, float low, float high)
	{
		float range = high - low;
		return low + (float)presetRandom.NextDouble() * range;
	}

	public static bool RandBool()
	{
		return Random.value > 0.5f;
	}
}
