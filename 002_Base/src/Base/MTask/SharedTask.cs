/*
 * Holds one static, auto-starting TaskPool allowing 8*512 = 4096 parallel tasks.
 */
namespace Base.MTask
{
    public class SharedTaskPool
    {
        public static TaskPool Instance { get; private set; }

        static SharedTaskPool()
        {
            Instance = new TaskPool(8*512,true);
        }
    }
}
