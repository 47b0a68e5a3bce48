namespace Base
{
    public class Singleton<T> where T : new()
    {
        private static readonly object InstanceLock = new object();
        private static T _Instance;
        private static bool Created = false;

        public static T Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (!Created)
                    {
                        _Instance = new T();
                        Created = true;
                    }
                    return _Instance;
                }
            }
        }
    }
}
