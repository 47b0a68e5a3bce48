using System;

namespace Base
{
    public static class GlobalRandom
    {
        private static readonly Random Random = new Random();

        public static int Next(int min, int max)
        {
            lock (Random)
            {
                return Random.Next(min, max);
            }
        }
    }
}
