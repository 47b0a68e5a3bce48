using System.Collections.Generic;

namespace Base
{
    public static class ListExt
    {
        /// <summary>添加非空且不重复的元素</summary>
        public static bool AddCheck<T>(this List<T> list, T item)
        {
            if (item == null || (item is string && string.IsNullOrEmpty(item as string)) || list.Contains(item))
            {
                return false;
            }
            list.Add(item);
            return true;
        }

        /// <summary>原地去重, 保留首次出现的顺序</summary>
        public static void UnDuplicate<T>(this List<T> list)
        {
            var seen = new HashSet<T>();
            list.RemoveAll(o => !seen.Add(o));
        }
    }
}
