using System.IO;

namespace Base
{
    public static class SafeFile
    {
        public static string ReadAllText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public static void WriteAllText(string path, string text)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, text);
        }
    }
}
