/*
 * Hands out one image object per normalized URL, so repeated or equivalent URLs share one
 * instance, and each instance is bound to this pool for its later download.
 */
using System;
namespace AppBase.ImageExt
{
    using System.Collections.Generic;
    using Base;
    using System.Text.RegularExpressions;

    public class ItemImagePool : RichNetImagePool<ItemImage>
    {

    }

    public abstract class RichNetImagePool<T> : NetImagePool
        where T : RichNetImage, new()
    {
        private Dictionary<string, T> ImageCache = new Dictionary<string, T>();

        public T Create(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return default(T);
            }

            // GIF URLs and URLs without a dot get null, the same as empty ones.
            if (url.ToLower().EndsWith(".gif"))
            {
                return null;
            }

            if (!url.Contains("."))
            {
                return null;
            }

            url = url.Trim();
            // Normalizes the cache key: cuts everything from "?" and from "@", replaces a
            // ".<digits>x...." size segment with one dot, and prefixes "http:" when missing. A
            // path ending "img.400x400.jpg?x=1" ends in "img.jpg" afterwards.
            url = Regex.Replace(url, @"\?.+", "");
            url = Regex.Replace(url, @"@.+", "");
            url = Regex.Replace(url, @"\.[0-9]+x.+\.", ".");
            url = url.StartsWith("http") ? url : "http:" + url;

            if (ImageCache.ContainsKey(url))
            {
                return ImageCache[url];
            }

            // Nothing in this class removes entries from ImageCache.
            T image = new T();
            image.SrcUrl = url;
            image.Pool = this;

            ImageCache[url] = image;
            return image;
        }
    }

}
