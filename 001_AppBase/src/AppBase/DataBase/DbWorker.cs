namespace AppBase.DataBase
{
    /// <summary>
    /// 数据控制器
    /// </summary>
    public static class DbWorker
    {
        /// <summary>
        /// 账户数据库
        /// </summary>
        public static IPlatUserData PlatUserDB { get; private set;}

        /// <summary>
        /// 初始化
        /// </summary>
        public static void Init()
        {
            // Must run before PlatUserDB is read, which stays null until then. Construction opens
            // the database file.
            PlatUserDB = new PlatUserLocalDB();
        }
    }
}
