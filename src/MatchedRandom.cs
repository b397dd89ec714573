/*
 * Static pseudo-random generator whose whole state is sixteen 32-bit words plus a position index,
 * so seventeen numbers capture it completely. Seed loads those numbers, PackSeed writes them back
 * out, and loading a packed state replays the same outputs from that point. Range is the call loot
 * rolling uses; because every caller shares one static state, an extra or skipped draw shifts all
 * later results.
 */
using System;
using UnityEngine;

public static class MatchedRandom
{
	private static uint[] state = new uint[16];

	private static uint index = 0u;

	private static uint[] TEST_SEQUENCE = new uint[]
	{
		2779096485u,
		1515870810u,
		2526451350u,
		1768515945u,
		3284386755u,
		1010580540u,
		2273806215u,
		2021161080u,
		1263225675u,
		3031741620u,
		757935405u,
		3537031890u,
		505290270u,
		3789677025u,
		uint.MaxValue,
		2004318071u,
		0u
	};

	/// <summary>
	/// Each word joins two 16-bit Unity random halves; the index starts at 0.
	/// </summary>
	public static uint[] RandomSeed()
	{
		uint[] seed = new uint[17];
		for (int i = 0; i < 16; i++)
		{
			seed[i] = (uint)(UnityEngine.Random.Range(0, 65536) | UnityEngine.Random.Range(0, 65536) << 16);
		}
		seed[16] = 0u;
		return seed;
	}

	/// <summary>
	/// Element 16 becomes the index and must be 0 to 15, because WELLRNG512 uses it as a state
	/// subscript without masking.
	/// </summary>
	public static void Seed(uint[] seventeenNumbers)
	{
		for (int i = 0; i < 16; i++)
		{
			MatchedRandom.state[i] = seventeenNumbers[i];
		}
		MatchedRandom.index = seventeenNumbers[16];
	}

	public static void PackSeed(ref uint[] seventeenNumbers)
	{
		for (int i = 0; i < 16; i++)
		{
			seventeenNumbers[i] = MatchedRandom.state[i];
		}
		seventeenNumbers[16] = MatchedRandom.index;
	}

	/// <summary>
	/// Mixes the word at index with the words 13 and 9 places ahead (mod 16), stores the result
	/// back, then steps index back by one, adding 15 and masking to 0-15, and returns the word
	/// rewritten there.
	/// </summary>
	public static uint WELLRNG512()
	{
		uint word = MatchedRandom.state[MatchedRandom.index];
		uint tap = MatchedRandom.state[MatchedRandom.index + 13u & 15u];
		uint mixed = word ^ tap ^ word << 16 ^ tap << 15;
		tap = MatchedRandom.state[MatchedRandom.index + 9u & 15u];
		tap ^= tap >> 11;
		word = (MatchedRandom.state[MatchedRandom.index] = (mixed ^ tap));
		uint tempered = word ^ (word << 5 & 3661901092u);
		MatchedRandom.index = (MatchedRandom.index + 15u & 15u);
		word = MatchedRandom.state[MatchedRandom.index];
		MatchedRandom.state[MatchedRandom.index] = (word ^ mixed ^ tempered ^ word << 2 ^ mixed << 18 ^ tap << 28);
		return MatchedRandom.state[MatchedRandom.index];
	}

	/// <summary>
	/// Returns a value in [min, max); a span of 1 or less returns min without drawing, so fixed
	/// ranges leave the state untouched. Example: Range(2, 5) returns 2 + draw % 3.
	/// </summary>
	public static int Range(int min, int max)
	{
		int span = max - min;
		if (span <= 1)
		{
			return min;
		}
		uint offset = MatchedRandom.WELLRNG512() % (uint)span;
		return min + (int)offset;
	}

	public static void LogSeed()
	{
		Debug.LogWarning(string.Format("{0, 12}, {1, 12}, {2, 12}, {3, 12},\r\n{4, 12}, {5, 12}, {6, 12}, {7, 12},\r\n{8, 12}, {9, 12}, {10, 12}, {11, 12},\r\n{12, 12}, {13, 12}, {14, 12}, {15, 12},\r\n{16, 12}", new object[]
		{
			MatchedRandom.state[0],
			MatchedRandom.state[1],
			MatchedRandom.state[2],
			MatchedRandom.state[3],
			MatchedRandom.state[4],
			MatchedRandom.state[5],
			MatchedRandom.state[6],
			MatchedRandom.state[7],
			MatchedRandom.state[8],
			MatchedRandom.state[9],
			MatchedRandom.state[10],
			MatchedRandom.state[11],
			MatchedRandom.state[12],
			MatchedRandom.state[13],
			MatchedRandom.state[14],
			MatchedRandom.state[15],
			MatchedRandom.index
		}));
	}

	private static void TestPrintFive()
	{
		uint first = MatchedRandom.WELLRNG512();
		uint second = MatchedRandom.WELLRNG512();
		uint third = MatchedRandom.WELLRNG512();
		uint fourth = MatchedRandom.WELLRNG512();
		uint fifth = MatchedRandom.WELLRNG512();
		Debug.Log(string.Format("{0, 12}, {1, 12}, {2, 12}, {3, 12}, {4, 12}", new object[]
		{
			first,
			second,
			third,
			fourth,
			fifth
		}));
	}

	/// <summary>
	/// Each reseed with the same sequence starts the same output again, and loading the state
	/// packed after four prints makes the last three lines repeat the three printed right after
	/// packing.
	/// </summary>
	public static void TestToLog()
	{
		uint[] numbers = new uint[17];
		MatchedRandom.Seed(MatchedRandom.TEST_SEQUENCE);
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.Seed(MatchedRandom.TEST_SEQUENCE);
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.Seed(MatchedRandom.TEST_SEQUENCE);
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.PackSeed(ref numbers);
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.Seed(numbers);
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
		MatchedRandom.TestPrintFive();
	}

	/// <summary>
	/// Takes the first 17 numeric elements of an array of at least 17 entries, skipping
	/// non-numbers; any other input logs an error and falls back to a fresh random seed.
	/// </summary>
	public static void FromJSON(JSONObject json)
	{
		uint[] seed = null;
		if (json.type == JSONObject.Type.ARRAY && json.list.Count >= 17)
		{
			seed = new uint[17];
			int count = 0;
			foreach (JSONObject element in json.list)
			{
				if (element.type == JSONObject.Type.NUMBER && count < 17)
				{
					seed[count++] = (uint)(element.n + Mathf.Epsilon);
				}
			}
			if (count < 17)
			{
				seed = null;
			}
		}
		if (seed != null)
		{
			MatchedRandom.Seed(seed);
		}
		else
		{
			Debug.LogError("ReceiveLootSeedResults found seed, but it contained too few values.");
			MatchedRandom.Seed(MatchedRandom.RandomSeed());
		}
	}
}
