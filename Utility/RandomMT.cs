using System;

// 警告 CS1591 を無効にします。
#pragma warning disable 1591

namespace Utility
{
  /// <summary>
  /// Mersenne Twister MT19937 with 32-bit output and a 624-word state.
  /// </summary>
  public class RandomMT
  {
    // Periodo parameters
    static int N = 624;
    static int M = 397;
    static uint MATRIX_A = 0x9908B0DF;  //  constant vector a
    static uint UPPER_MASK = 0x80000000;  //  most significant w-r bits
    static uint LOWER_MASK = 0x7FFFFFFF;  // least significant r bits

    static uint[] mag01 = new uint[] { 0x0, MATRIX_A };

    uint[] mt = new uint[N];  // the array for the state vector
    /// <summary>
    /// This marker makes GenrandInt32 seed itself with 5489 if no seed was set.
    /// </summary>
    int mti = N + 1;  // mti==N+1 means mt[N] is not initialized

    public RandomMT()
    {
      InitGenrand((uint)Environment.TickCount);
    }

    public RandomMT(int Seed)
    {
      InitGenrand((uint)Seed);
    }

    public float NextFloat()
    {
      return GenrandReal1f();
    }

    public double NextDouble()
    {
      return GenrandReal1();
    }

    public int Next(int minValue, int maxValue)
    {
      // Modulo gives slight bias unless the range divides 2^31; maxValue must be above minValue or
      // the divide throws.
      return minValue + (GenrandInt31() % (maxValue - minValue));
    }

    public int Next(int maxValue)
    {
      return Next(0, maxValue);
    }

    public int Next()
    {
      return (int)GenrandInt32();
    }

    public void NextBytes(byte[] buffer)
    {
      for (int i = 0; i < buffer.Length; i++)
      {
        buffer[i] = (byte)GenrandInt31();
      }
    }

    public bool NextBool()
    {
      return Next(2) == 0 ? true : false;
    }

    // gaussian random number generator
    public float Gaussian()
    {
      float ret = 0;
      // Averages six uniform [0,1] samples: a mean of 0.5 with a roughly bell-shaped spread, not a
      // standard normal.
      for (int i = 0; i < 6; i++)
      {
        ret += (float)NextDouble();
      }
      return ret * (1.0f / 6.0f);
    }

    // scatter
    public float Scattered(float scattered)
    {
      // Returns 1 plus or minus scattered percent. Example: 10 gives a value in [0.9, 1.1].
      return 1.0f + (float)(NextDouble() * 2 - 1) * scattered / 100.0f;
    }

    // initializes mt[N] with a seed
    public void InitGenrand(uint Seed)
    {
      mt[0] = Seed & 0xFFFFFFFF;

      mti = 1;
      while (mti < N)
      {
        mt[mti] =
           (1812433253 * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti);

        mti++;
      }
    }

    public void InitByArray(uint[] init_key)
    {
      uint i, j;
      int k;

      InitGenrand(19650218);

      i = 1;
      j = 0;
      // Runs at least N steps, and more when the key is longer, so every key word is mixed in.
      k = (N > init_key.Length ? N : init_key.Length);
      for (; k > 0; k--)
      {
        mt[i] = (mt[i] ^ ((mt[i - 1] ^ (mt[i - 1] >> 30)) * 1664525)) + init_key[j] + j;
        i++;
        j++;

        if (i >= N)
        {
          mt[0] = mt[N - 1];
          i = 1;
        }

        if (j >= init_key.Length)
        {
          j = 0;
        }
      }

      for (k = N - 1; k > 0; k--)
      {
        mt[i] = (mt[i] ^ ((mt[i - 1] ^ (mt[i - 1] >> 30)) * 1566083941)) - i;
        i++;
        if (i >= N)
        {
          mt[0] = mt[N - 1];
          i = 1;
        }
      }

      mt[0] = 0x80000000; /* MSB is 1; assuring non-zero initial array */
    }

    // generates a random number on [0,0xFFFFFFFF]-interval
    public uint GenrandInt32()
    {
      uint y;

      // mag01[x] = x * MATRIX_A  for x=0,1

      if (mti >= N)
      { // generate N words at one time

        int kk;

        if (mti == N + 1)  // if init_genrand() has not been called,
        {
          InitGenrand(5489); // a default initial seed is used
        }

        // Regenerates the whole state in three parts so index kk + M wraps around the array
        // without a modulo.
        for (kk = 0; kk < N - M; kk++)
        {
          y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
          mt[kk] = mt[kk + M] ^ (y >> 1) ^ mag01[y & 0x1];
        }

        for (; kk < N - 1; kk++)
        {
          y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
          mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ mag01[y & 0x1];
        }

        y = (mt[N - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
        mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ mag01[y & 0x1];

        mti = 0;
      }

      y = mt[mti++];
      // Tempering spreads the state bits across the output; these shifts and masks are part of the
      // algorithm.
      y ^= (y >> 11);
      y ^= ((y << 7) & 0x9d2c5680);
      y ^= ((y << 15) & 0xefc60000);
      y ^= (y >> 18);

      return y;
    }

    // generates a random number on [0, 2^31-1]-interval
    public int GenrandInt31()
    {
      return (int)(GenrandInt32() >> 1);
    }

    // generates a random number on [0,1]-real-interval
    public double GenrandReal1()
    {
      return GenrandInt32() * (1.0 / 4294967295.0);
    }

    // generates a random number on [0,1]-real-interval
    public float GenrandReal1f()
    {
      return GenrandInt32() * (1.0f / 4294967295.0f);
    }

    // generates a random number on [0,1)-real-interval
    public double GenrandReal2()
    {
      return GenrandInt32() * (1.0 / 4294967296.0);
    }

    // generates a random number on (0,1)-real-interval
    public double GenrandReal3()
    {
      return (GenrandInt32() + 0.5) * (1.0 / 4294967296.0);
    }

    // generates a random number on [0,1) with 53-bit resolution
    public double GenrandRes53()
    {
      uint a = GenrandInt32() >> 5;
      uint b = GenrandInt32() >> 6;
      // Joins 27 and 26 bits into a 53-bit integer, then divides by 2^53.
      return (a * 67108864.0 + b) * (1.0 / 9007199254740992.0);
    }


    // これ以下の初期化コードは Mersenne Twister の公式サイトのテストコードからの移植
    public void Test()
    {
      uint[] init = { 0x123, 0x234, 0x345, 0x456 };

      InitByArray(init);

      Console.WriteLine("1000 outputs of genrand_int32()\n");
      for (uint i = 0; i < 1000; i++)
      {
        uint r = GenrandInt32();
        Console.Write("{0} ", r.ToString("d10"));

        if (i % 5 == 4)
        {
          Console.WriteLine("");
        }
      }

      Console.WriteLine("\n1000 outputs of genrand_real2()");
      for (uint i = 0; i < 1000; i++)
      {
        Console.Write("{0} ", GenrandReal2().ToString("f8"));

        if (i % 5 == 4)
        {
          Console.WriteLine("");
        }
      }

      InitGenrand(0x12345678);
      for (int j = 0; j < 100; j++)
      {
        Console.WriteLine(GenrandInt32().ToString("x8"));
      }
    }
  }
}
