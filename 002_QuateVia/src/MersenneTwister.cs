/*
 * Produces pseudo-random numbers with the MT19937 Mersenne Twister, exposed through System.Random.
 * The state is a 624-entry array held in longs, and each entry is masked to 32 bits. The
 * constructors call init_genrand, which fills the state. Whenever the index runs out,
 * genrand_int32 regenerates all 624 entries, then tempers one entry per call. Only Next(int) is
 * overridden, so other Random members still draw from the base generator that the base constructor
 * seeds.
 */
using System;

public class MersenneTwister : Random
{
	private int N_RANDOM;

	private int M_RANDOM;

	private long MATRIX_A;

	private long UPPER_MASK;

	private long LOWER_MASK;

	private long[] mt;

	private int mti;

	public MersenneTwister()
	{
		init_genrand(DateTime.Now.Ticks);
	}

	public MersenneTwister(int seed)
		: base(seed)
	{
		init_genrand(seed);
	}

	private void Init()
	{
		N_RANDOM = 624;
		M_RANDOM = 397;
		MATRIX_A = 2567483615L;
		UPPER_MASK = 2147483648L;
		LOWER_MASK = 2147483647L;
		mt = new long[N_RANDOM];
		mti = N_RANDOM + 1;
	}

	private void init_genrand(long s)
	{
		Init();
		mt[0] = s & 0xFFFFFFFFu;
		mti = 1;
		while (mti < N_RANDOM)
		{
			// Each entry is built from the previous one. The long product can pass 32 bits, so the
			// next line masks it back.
			mt[mti] = 1812433253 * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + mti;
			mt[mti] &= 0xFFFFFFFFu;
			mti++;
		}
	}

	public long genrand_int32()
	{
		long value;
		// mti reaching 624 means every entry has been used, so the whole array is twisted in place
		// and mti restarts at 0.
		if (mti >= N_RANDOM)
		{
			long[] mag01 = new long[2] { 0L, MATRIX_A };
			if (mti == N_RANDOM + 1)
			{
				init_genrand(5489L);
			}
			int k = 0;
			while (k < N_RANDOM - M_RANDOM)
			{
				value = (mt[k] & UPPER_MASK) | (mt[k + 1] & LOWER_MASK);
				mt[k] = mt[k + M_RANDOM] ^ (value >> 1) ^ mag01[value & 1];
				k++;
			}
			while (k < N_RANDOM - 1)
			{
				value = (mt[k] & UPPER_MASK) | (mt[k + 1] & LOWER_MASK);
				mt[k] = mt[k + (M_RANDOM - N_RANDOM)] ^ (value >> 1) ^ mag01[value & 1];
				k++;
			}
			value = (mt[N_RANDOM - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
			mt[N_RANDOM - 1] = mt[M_RANDOM - 1] ^ (value >> 1) ^ mag01[value & 1];
			mti = 0;
		}
		value = mt[mti++];
		value ^= value >> 11;
		value ^= (value << 7) & 0x9D2C5680u;
		value ^= (value << 15) & 0xEFC60000u;
		value ^= value >> 18;
		return value;
	}

	private long genrand_int31()
	{
		return genrand_int32() >> 1;
	}

	private double genrand_real1()
	{
		return genrand_int32() * 2.3283064370807974E-10;
	}

	private double genrand_real2()
	{
		return genrand_int32() * 2.3283064365386963E-10;
	}

	private double genrand_real3()
	{
		return (genrand_int32() + 0.5) * 2.3283064365386963E-10;
	}

	private double genrand_res53()
	{
		long high = genrand_int32() >> 5;
		long low = genrand_int32() >> 6;
		return (high * 67108864.0 + low) * 1.1102230246251565E-16;
	}

	/// <summary>
	/// For a positive maxValue the result lies in 0..maxValue-1, since a 31-bit draw is never
	/// negative; a draw of 1000 with maxValue 7 gives 6.
	/// </summary>
	public override int Next(int maxValue)
	{
		return (int)(genrand_int31() % maxValue);
	}
}
