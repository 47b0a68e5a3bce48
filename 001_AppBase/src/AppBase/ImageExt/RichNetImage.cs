/*
 * Combines RichImage with a pool-managed download. Download takes a handle from Pool, loads the
 * shared NetImage and installs its Bitmap as an external raw image that RichImage won't dispose.
 * Until the image is edited, size, capacity, bytes and Base64 come from the stored download data
 * instead of a fresh encode; after an edit, the RichImage versions apply. Release hands the handle
 * back to the pool.
 */
using System;

namespace AppBase.ImageExt
{
    using System.Drawing;
    using System.Threading.Tasks;

    public abstract class RichNetImage : RichImage
    {
        public string SrcUrl;
        public NetImagePool Pool;

        private NetImage NetImage;
        private long Cipher;

        /// <summary>
        /// Unedited size is the source size from before any pool resize, and reading it needs
        /// Download to have set NetImage.
        /// </summary>
        public override int Height => IsEdited ? base.Height : NetImage.RawHeight;
        public override int Width => IsEdited ? base.Width : NetImage.RawWidth;


        public override void Release()
        {
            base.Release();
            Pool.Collect(Cipher);
        }

        public override string ToString()
        {
            return $"{SrcUrl}, {Width}x{Height}";
        }

        public virtual async Task<bool> Download()
        {
            // A non-zero Cipher means Download has already run, so a repeat call only reports
            // whether an image is present, without reloading.
            if (Cipher != 0)
            {
                return this.Image != null;
            }

            Cipher = Pool.Alloc(SrcUrl);
            NetImage = await Pool.LoadImage(Cipher);

            if (NetImage == null)
            {
                return false;
            }

            // SetExternalImage returns false if a raw image was set earlier.
            return SetExternalImage(NetImage.Image);
        }

        public override async Task<int> GetCapacity()
        {
            if (IsEdited)
            {
                return await base.GetCapacity();
            }

            return NetImage.RawCapacity;
        }

        public override async Task<byte[]> ToBinary()
        {
            if (IsEdited)
            {
                return await base.ToBinary();
            }

            return NetImage.RawBinary;
        }

        public override async Task<string> ToBase64()
        {
            if (IsEdited)
            {
                return await base.ToBase64();
            }
            
            if (String.IsNullOrEmpty(NetImage.RawBase64))
            {
                // Computed once from the unedited Image and stored on the shared NetImage, so
                // other images on the same pool entry reuse the text.
                NetImage.RawBase64 = await base.ToBase64();
            }

            return NetImage.RawBase64;
        }
    }

}
