/*
 * Shares downloaded images among holders of the same URL through reference counting.
 * NetImagePool.Alloc gives each caller a long handle mapped to a per-URL ImageEntry. LoadImage
 * downloads and decodes that entry, and Collect drops a handle and unloads the entry once its last
 * handle is gone. One static semaphore with 25 slots throttles downloads across all pools.
 * NetImage holds the loaded result: raw size, JPEG bytes, original format and a Bitmap that may be
 * resized to the pool's expected size.
 */
namespace AppBase.ImageExt
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Threading;
    using System.Threading.Tasks;
    using AForge.Imaging.Filters;
    using Base.Http;

    public sealed class NetImage
    {
        public NetImage(int capacity, int height, int width, byte[] bytes, ImageFormat format, Bitmap image)
        {
            this.RawCapacity = capacity;
            this.RawHeight = height;
            this.RawWidth = width;
            this.RawBinary = bytes;
            this.RawFormat = format;
            this.Image = image;
        }

        /// <summary>
        /// RawCapacity is the length of RawBinary, and RawWidth and RawHeight are the size before
        /// any resize, so they can differ from Image's own size.
        /// </summary>
        public int RawCapacity { get; private set; }
        public int RawHeight { get; private set; }
        public int RawWidth { get; private set; }
        public byte[] RawBinary;
        public ImageFormat RawFormat { get; private set; }
        public Bitmap Image { get; private set; }
        /// <summary>
        /// Starts null; RichNetImage.ToBase64 fills it on first use.
        /// </summary>
        public string RawBase64;
    }

    public abstract class NetImagePool
    {
        protected NetImagePool()
        {

        }

        /// <summary>
        /// Subclasses set these, and Alloc copies them into each new entry, so later changes don't
        /// affect entries that already exist; Load resizes only when both are positive.
        /// </summary>
        protected int ExpectHeight;
        protected int ExpectWidth;

        private Dictionary<long, ImageEntry> ImageMap = new Dictionary<long, ImageEntry>();

        private class ImageEntry
        {
            /// <summary>
            /// The number of live handles pointing at this entry; Load checks it after its awaits
            /// so it stops work once every handle has been collected.
            /// </summary>
            public int RefCount;
            public string Url = String.Empty;
            public int ExpectHeight;
            public int ExpectWidth;
            public NetImage NetImage { get; private set; }

            public async Task Load()
            {
                if (NetImage != null)
                {
                    return;
                }

                // The static semaphore caps concurrent downloads at 25 across every pool, and a
                // slot is held only for the HTTP request.
                await Semctl.WaitAsync();
                var requester = new LightHttp(Url);
                requester.SetRWTimeOut(LightHttp.HTTP_TIME_OUT_LEVEL_1);
                byte[] bytes = await requester.DoGetRaw();
                Semctl.Release();

                // If every handle was collected during the download, decoding is skipped and
                // NetImage stays null.
                if (RefCount == 0)
                {
                    return;
                }

                var image = await bytes.ToImage();
                if (image == null)
                {
                    return;
                }

                // Non-JPEG sources are re-encoded, so RawBinary and RawCapacity always describe
                // JPEG data; JPEGs keep the bytes as downloaded.
                if (!image.IsJpeg())
                {
                    bytes = await image.ToBytes();
                }

                // Size and format are read before resizing, which is why RawWidth and RawHeight
                // keep the source size.
                var capacity = bytes.Length;
                int w = image.Width;
                int h = image.Height;
                var format = image.RawFormat;

                if (ExpectWidth > 0 && ExpectHeight > 0)
                {
                    // Example: with an expected size of 200x200, an 800x600 download is kept as a
                    // 200x200 Bitmap while RawWidth stays 800.
                    var bmp = new ResizeBilinear(ExpectWidth, ExpectHeight).Apply(image);
                    image.Dispose();
                    image = bmp;
                }

                // A second check after the resize awaits: a bitmap finished for no remaining
                // holder is disposed.
                if (RefCount == 0)
                {
                    image.Dispose();
                    return;
                }

                NetImage = new NetImage(capacity, h, w, bytes, format, image);
            }

            public void Unload()
            {
                if (NetImage == null)
                {
                    return;
                }

                // Disposes the shared Bitmap, so a RichImage still holding it as its external
                // image must not draw with it after this.
                NetImage.Image?.Dispose();
                NetImage.RawBinary = null;
                NetImage = null;
            }
        }

        public long Alloc(string url)
        {
            ImageEntry entry = null;
            // A linear search by URL lets every handle to one URL share a single download and
            // bitmap.
            foreach (var pair in ImageMap)
            {
                if (pair.Value.Url == url)
                {
                    entry = pair.Value;
                    break;
                }
            }

            if (entry == null)
            {
                entry = new ImageEntry();
                entry.Url = url;
                entry.ExpectHeight = ExpectHeight;
                entry.ExpectWidth = ExpectWidth;
            }

            // Each call gets its own key even when the entry is shared; RefCount counts those
            // keys.
            entry.RefCount++;

            long cipher = Base.IDCreator.NextGuid;
            ImageMap[cipher] = entry;
            return cipher;
        }

        public void Collect(long cipher)
        {
            if (ImageMap.ContainsKey(cipher) == false)
            {
                return;
            }

            ImageEntry entry = ImageMap[cipher];

            // The key is removed first, so collecting the same handle twice does nothing the
            // second time.
            ImageMap.Remove(cipher);
            entry.RefCount--;
            if (entry.RefCount == 0)
            {
                entry.Unload();
            }
        }

        public async Task<NetImage> LoadImage(long cipher)
        {
            if (ImageMap.ContainsKey(cipher) == false)
            {
                return null;
            }

            var entry = ImageMap[cipher];
            // Load runs through MethodExt.OnceRun, and Load itself returns at once when NetImage
            // is already set.
            await Base.MethodExt.OnceRun(entry.Load);
            return entry.NetImage;
        }

        public void UnloadAll()
        {
            // A shared entry is visited once per handle, and the null check in Unload makes the
            // repeats harmless; RefCount is not reset.
            foreach (var pair in ImageMap)
            {
                pair.Value.Unload();
            }

            ImageMap.Clear();
        }

        private static SemaphoreSlim Semctl = new SemaphoreSlim(25, 25);
    }
}
