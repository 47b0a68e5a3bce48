/*
 * Extension helpers that move images between Bitmap, JPEG bytes and Base64 text. ToImage and
 * ToBytes decode and encode on the thread pool through Task.Run. ToBytes always produces JPEG, so
 * GetCapacity and the Image form of ToBase64 measure or encode a JPEG re-encoding, not the source
 * bytes. Fewer than 10 bytes counts as no image in both helpers that take bytes.
 */
namespace AppBase.ImageExt
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading.Tasks;
    using Base;

    public static class ImageTool
    {


        public static bool IsJpeg(this Image image)
        {
            return image.RawFormat.Equals(ImageFormat.Jpeg);
        }

        public static async Task<Bitmap> ToImage(this byte[] bytes)
        {
            // Null or under 10 bytes returns null without trying to decode.
            if (bytes == null || bytes.Length < 10)
            {
                return null;
            }

            return await Task.Run(() =>
            {
                Bitmap image = null;
                MemoryStream stream = new MemoryStream(bytes);
                try
                {
                    image = new Bitmap(stream);
                }
                catch (Exception error)
                {
                    // A decoding failure is logged and yields null instead of throwing.
                    GLogger.Exception(error.ToString());
                    stream.Dispose(); // 成功时 Bitmap 在其生命期内仍要读这个流
                }

                return image;
            });
        }

        public static async Task<byte[]> ToBytes(this Image image)
        {
            return await Task.Run(() =>
            {
                byte[] bytes = new byte[0];
                MemoryStream stream = new MemoryStream();
                Bitmap temp = null;
                // The copy is made while holding a lock on the source image, so other code that
                // locks the same Bitmap can't use it mid-copy; encoding then works on the copy
                // outside the lock.
                lock (image)
                {
                    temp = new Bitmap(image);
                }

                try
                {
                    // Encodes as JPEG whatever the source format; on failure, the empty array set
                    // above is returned.
                    temp.Save(stream, ImageFormat.Jpeg);
                    bytes = new byte[stream.Length];
                    stream.Position = 0;
                    stream.Read(bytes, 0, bytes.Length);
                }
                catch (Exception error)
                {
                    GLogger.Exception(error.ToString());
                }
                finally
                {
                    temp?.Dispose();
                }

                stream.Dispose();
                return bytes;
            });
        }

        public static async Task<string> ToBase64(this byte[] bytes)
        {
            // This is how the empty array from a failed ToBytes becomes an empty string.
            if (bytes.Length < 10)
            {
                return string.Empty;
            }

            return await MethodExt.Run<string, byte[]>(Convert.ToBase64String, bytes);
        }

        public static async Task<string> ToBase64(this Image image)
        {
            return await (await image.ToBytes()).ToBase64();
        }

        public static async Task<int> GetCapacity(this Image image)
        {
            return (await image.ToBytes()).Length;
        }

    }

}
