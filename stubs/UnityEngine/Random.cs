// Stand-in for UnityEngine.Random: Unity's ranges (int max exclusive, float max inclusive) on System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // Seeds the sequence so a test can repeat it.
        public static void InitState(int iSeed) { rng = new System.Random(iSeed); }

        // max is exclusive; equal bounds give min, and reversed bounds give a value in (max, min].
        public static int Range(int iMin, int iMax)
        {
            if (iMin == iMax)
                return iMin;
            if (iMin < iMax)
                return iMin + (int)(rng.NextDouble() * ((long)iMax - iMin));
            return iMin - (int)(rng.NextDouble() * ((long)iMin - iMax));
        }

        // Both bounds inclusive.
        public static float Range(float fMin, float fMax)
        {
            return fMin + (fMax - fMin) * value;
        }

        public static float value { get { return (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24)); } }
    }
}
