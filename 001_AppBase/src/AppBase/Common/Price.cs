/*
 * Collects money helpers and a config persistence layer. PriceTool converts between yuan as float
 * and fen as int and rounds arithmetic results to whole fen. CfgInst keeps one lazily loaded
 * settings object per type, and CfgMulti adds one cached object per type and suffix. Both load and
 * save through CfgTool, which writes each object as indented JSON, encrypted, into a lowercased
 * .cfg file under UtilFolder.Setting.
 */
namespace AppBase.Common
{
    using System;
    using System.Collections.Generic;
    using Base;
    public static class PriceTool
    {
        /// <summary>
        /// Convert.ToInt32 rounds to the nearest fen, with halves going to even, instead of
        /// truncating, so float noise around 1999 still gives 1999; values outside int range throw
        /// OverflowException.
        /// </summary>
        public static int ToFen(this float price)
        {
            return Convert.ToInt32(price * 100);
        }

        public static float ToYuan(this int price)
        {
            return price / 100.0f;
        }

        /// <summary>
        /// Goes through fen and back to round to two decimals: 3.14159 becomes 314 fen, then 3.14.
        /// </summary>
        public static float FmYuan(this float price)
        {
            return price.ToFen().ToYuan();
        }

        public static float PriceMulti(this float price, float multi)
        {
            // Example: 10 times 1.15 gives 11.5 once rounded to whole fen.
            return (price * multi).FmYuan();
        }

        public static float PriceAdd(this float price, float add)
        {
            return (price + add).FmYuan();
        }

        public static float PriceAddRand(this float price, float addMin, float addMax)
        {
            // Both bounds are converted to fen first so the random step is whole fen: 0.5 to 1.0
            // yuan becomes GlobalRandom.Next(50, 100). Unlike PriceAdd, the sum is not passed
            // through FmYuan.
            int min = addMin.ToFen();
            int max = addMax.ToFen();
            int add = GlobalRandom.Next(min, max);
            return price + add.ToYuan();
        }
    }

    public class CfgInst<T> where T : class, new()
    {
        private static T _Instance;
        public static T Instance
        {
            get
            {
                // Loaded on first access from the file named after T; later reads return the same
                // object, so edits made through Instance are what SaveConfig writes.
                if (_Instance == null)
                {
                    _Instance = CfgTool.GetSetting<T>();
                }
                return _Instance;
            }
        }

        public static void SaveConfig(bool tips = true)
        {
            CfgTool.SaveSetting(Instance, tips);
        }
    }

    public class CfgMulti<T> : CfgInst<T> where T : class, new()
    {
        /// <summary>
        /// Keyed by suffix after null is turned into empty; each suffix is read from disk once and
        /// stays cached until DeleteConfigOf removes it.
        /// </summary>
        private static Dictionary<string, T> Map = new Dictionary<string, T>();

        private static string GetPath(string tail)
        {
            // An empty suffix maps to the same file as CfgInst<T>.Instance, but GetConfigOf("")
            // caches a separate object, so two copies of that file's settings can exist. Suffix
            // "A" gives T's name plus "_A", which CfgTool lowercases.
            if (string.IsNullOrEmpty(tail))
            {
                return typeof(T).Name;
            }
            else
            {
                return typeof(T).Name + "_" + tail;
            }
        }
        public static T GetConfigOf(string tail)
        {
            tail = tail ?? string.Empty;
            if (Map.ContainsKey(tail))
            {
                return Map[tail];
            }

            var config = CfgTool.GetSetting<T>(GetPath(tail));
            Map[tail] = config;

            return config;
        }

        public static void SaveConfigOf(string tail, bool tips = true)
        {
            // Because this goes through GetConfigOf, saving a suffix that was never loaded first
            // reads it, or creates new T(), and then writes that object back.
            var config = GetConfigOf(tail);
            var path = GetPath(tail);
            CfgTool.SaveSetting(config, path, tips);
        }

        public static void DeleteConfigOf(string tail)
        {
            tail = tail ?? string.Empty;
            // The file is deleted first and then the cached object, so the next GetConfigOf reads
            // from disk again instead of returning the old object.
            CfgTool.DeleteSetting(GetPath(tail));

            if (Map.ContainsKey(tail))
            {
                Map.Remove(tail);
            }
        }


    }

    public static class CfgTool
    {
        public static void SaveSetting(object obj, string fileName, bool tips = true)
        {
            // SaveSetting, GetSetting and DeleteSetting all lowercase the name, so they agree on
            // one file whatever the casing of the type name or suffix.
            fileName = fileName.ToLower();

            var filePath = UtilFolder.Setting + "/" + fileName + ".cfg";
            // The whole JSON text is encrypted before writing, so the file on disk is not readable
            // JSON.
            var raw = Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
            var content = Base.Encrypter.EncryptString(raw);
            Base.SafeFile.WriteAllText(filePath, content);
            if (tips)
            {
                Displayer.Instance.MessageOk("配置保存成功");
            }
            return;
        }

        public static void SaveSetting(object obj, bool tips = true)
        {
            // Uses the runtime type name, so saving a subclass instance writes the subclass's
            // file, not the file GetSetting<TBase>() reads.
            SaveSetting(obj, obj.GetType().Name, tips);
        }

        public static T GetSetting<T>(string fileName) where T : class, new()
        {
            fileName = fileName.ToLower();

            var filePath = UtilFolder.Setting + "/" + fileName + ".cfg";
            var content = Base.SafeFile.ReadAllText(filePath);
            // Empty file text, or text that decrypts to empty, yields a default-constructed T
            // instead of an error.
            if (string.IsNullOrEmpty(content))
            {
                return new T();
            }

            var rawJson = Base.Encrypter.DecryptString(content);
            if (string.IsNullOrEmpty(rawJson))
            {
                return new T();
            }

            return Base.JsonExt.Deserialize<T>(rawJson, false);
        }

        public static T GetSetting<T>() where T : class, new()
        {
            return GetSetting<T>(typeof(T).Name);
        }

        public static void DeleteSetting(string fileName)
        {
            fileName = fileName.ToLower();

            string path = UtilFolder.Setting + "/" + fileName + ".cfg";
            // Deleting a file that doesn't exist does nothing.
            if (System.IO.File.Exists(path) == false)
            {
                return;
            }

            System.IO.File.Delete(path);
        }

        public static void DeleteSetting<T>()
        {
            DeleteSetting(typeof(T).Name);
        }
    }
}
