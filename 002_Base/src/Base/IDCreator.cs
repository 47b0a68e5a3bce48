/*
 * Supplies a process-wide counter ID that starts at 1 and grows by one per read, and a random long
 * taken from the first eight bytes of a new Guid.
 */
using System;
namespace Base
{
    public static class IDCreator
    {
        static ulong _next_id = 0;
        public static ulong NextID => ++_next_id;

        public static long NextGuid
        {
            get
            {
                var guid = System.Guid.NewGuid();
                byte[] bytes = guid.ToByteArray();
                return BitConverter.ToInt64(bytes, 0);
            }
        }
    }
}
