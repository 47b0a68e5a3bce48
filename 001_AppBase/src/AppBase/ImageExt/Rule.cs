/*
 * Keeps an image as a raw bitmap plus an optional edited copy, and fits it to an ImageRule of
 * size, aspect and encoded-size limits. Reads go through Image, which prefers the edit. Assigning
 * Image replaces the edit and disposes the old one, and Revert returns to the raw bitmap. RawMode
 * records whether the raw bitmap is owned here or borrowed, which decides disposal in Release.
 * ApplyRule checks the rule, computes a target size, calls Resize and checks again, reverting if
 * the result still fails.
 */
namespace AppBase.ImageExt
{
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    public class ImageRule
    {
        public int MinWidth;
        public int MaxWidth;
        public int MinHeight;
        public int MaxHeight;
        public int MaxCapacity;
        public bool NeedSquare; // 1:1
    }

    public partial class RichImage
    {
        private ERawMode RawMode;
        private Bitmap RawImage;

        // 编辑的记录
        private Bitmap EditImage;

        public Bitmap Image
        {
            get => (EditImage == null) ? RawImage : EditImage;
            set
            {
                // Assigning disposes the previous edit, so a bitmap read from Image before an edit
                // must not be used afterwards; assigning null reverts to the raw image.
                EditImage?.Dispose();
                EditImage = value;
            }
        }

        public bool HasImage => (Image != null);
        public bool IsEdited => (EditImage != null);

        public int MinSide => Math.Min(Width, Height);
        public int MaxSide => Math.Max(Width, Height);
        public bool IsSquare => Height == Width;

        /// <summary>
        /// Always at most 1: a 1000x800 image gives 0.8 whichever way round it is.
        /// </summary>
        public float Ratio => Math.Min(H_Ratio_W, W_Ratio_H);

        public float H_Ratio_W => Height * 1.0f / Width;

        public float W_Ratio_H => Width * 1.0f / Height;

        /// <summary>
        /// Without an image the size is 0, which makes the ratios above NaN.
        /// </summary>
        public virtual int Height => (Image == null) ? 0 : Image.Height;

        public virtual int Width => (Image == null) ? 0 : Image.Width;

        public override string ToString()
        {
            return $"{Width},{Height}";
        }

        public virtual void Release()
        {
            // Nothing is released without an image; the raw bitmap is disposed only when owned,
            // since an ExternalImage belongs to whoever supplied it, such as the NetImagePool.
            if (!HasImage)
            {
                return;
            }

            EditImage?.Dispose();
            EditImage = null;

            if (RawMode != ERawMode.ExternalImage)
            {
                RawImage?.Dispose();
            }
            RawImage = null;
        }

        public async Task<bool> SetBinary(byte[] bytes)
        {
            // All three setters refuse when a raw image already exists, so the raw image can be
            // set only once per Release.
            if (RawImage != null)
            {
                return false;
            }

            RawMode = ERawMode.Binary;
            // A decoding failure leaves RawImage null and returns false, while RawMode is Binary
            // either way.
            RawImage = await bytes.ToImage();
            return RawImage != null;
        }

        public bool SetManagedImage(Bitmap image)
        {
            if (image == null)
            {
                return false;
            }

            if (RawImage != null)
            {
                return false;
            }

            RawMode = ERawMode.ManagedImage;
            RawImage = image;
            return true;
        }

        public bool SetExternalImage(Bitmap image)
        {
            if (image == null)
            {
                return false;
            }

            if (RawImage != null)
            {
                return false;
            }

            RawMode = ERawMode.ExternalImage;
            RawImage = image;
            return true;
        }

        public enum ERawMode
        {
            Binary,
            ManagedImage,
            ExternalImage,
        }

        public virtual async Task<int> GetCapacity()
        {
            // Measured as the length of a JPEG encoding of the current image.
            return await ImageTool.GetCapacity(Image);
        }

        public virtual async Task<byte[]> ToBinary()
        {
            return await ImageTool.ToBytes(Image);
        }

        public virtual async Task<string> ToBase64()
        {
            return await ImageTool.ToBase64(Image);
        }

        public async Task<bool> MatchRule(ImageRule rule)
        {
            // Bounds are inclusive, and because capacity is checked last with short-circuit ||,
            // the JPEG encode runs only when the dimensions already pass.
            if (Width < rule.MinWidth ||
                Width > rule.MaxWidth ||
                Height < rule.MinHeight ||
                Height > rule.MaxHeight ||
                (rule.NeedSquare && !IsSquare) ||
                await GetCapacity() > rule.MaxCapacity)
            {
                return false;
            }
            return true;
        }

        public void Revert()
        {
            EditImage?.Dispose();
            EditImage = null;
        }

        public async Task SquareToMin()
        {
            // Centre crop: an 800x600 image gives a 600x600 square taken from x 100, y 0.
            int side = Math.Min(Image.Width, Image.Height);
            var square = new Bitmap(side, side);
            using (var g = Graphics.FromImage(square))
            {
                var from = new Rectangle((Image.Width - side) / 2, (Image.Height - side) / 2, side, side);
                g.DrawImage(Image, new Rectangle(0, 0, side, side), from, GraphicsUnit.Pixel);
            }
            Image = square;
        }

        public async Task SquareToMax()
        {
            int side = Math.Max(Image.Width, Image.Height);
            // Pads instead of cropping: 800x600 becomes 800x800 on white, with the image drawn at
            // y 100.
            var square = new Bitmap(side, side);
            using (var g = Graphics.FromImage(square))
            {
                g.Clear(Color.White);
                g.DrawImage(Image, (side - Image.Width) / 2, (side - Image.Height) / 2, Image.Width, Image.Height);
            }
            Image = square;
        }

        public async Task<bool> ApplyRule(ImageRule rule)
        {
            if (await MatchRule(rule))
            {
                return true;
            }

            int targetH = this.Height;
            int targetW = this.Width;
            // A Ratio under 0.75 means one side is less than three quarters of the other; 1000x700
            // gives 0.7 and is refused under a square rule.
            if (rule.NeedSquare && this.Ratio < 0.75f)
            {//宽的实在是有点多了...取消
                return false;
            }

            if (rule.NeedSquare)
            {
                // A square target takes the longer side, so myRatio becomes 1: a 1000x800 image
                // aims for 1000x1000.
                targetH = targetW = MaxSide;
            }

            // myRatio is height over width. multiMaxRatio (MaxH/MinW) is the tallest shape and
            // pilerMinRatio (MinH/MaxW) the flattest shape the rule can hold. pilerMaxRatio and
            // multiMinRatio mark where both max or both min limits are reached together, and they
            // pick which side to clamp.
            float myRatio = targetH * 1.0f / targetW;
            float multiMaxRatio = rule.MaxHeight * 1.0f / rule.MinWidth;
            float pilerMaxRatio = rule.MaxHeight * 1.0f / rule.MaxWidth;
            float multiMinRatio = rule.MinHeight * 1.0f / rule.MinWidth;
            float pilerMinRatio = rule.MinHeight * 1.0f / rule.MaxWidth;
            if (myRatio < pilerMinRatio)
            {//图片太扁了，不符合条件
                return false;
            }
            if (myRatio > multiMaxRatio)
            {//图片太瘦了，不符合条件
                return false;
            }

            // Only the first matching branch runs. Example rule: 480 to 800 on both sides. A
            // 1600x1200 image has myRatio 0.75, below pilerMaxRatio 1, so the width branch gives
            // 800x600. A square target of 1000x1000 takes this height branch and gives 800x800.
            if (targetH > rule.MaxHeight && myRatio >= pilerMaxRatio)
            {
                // y 超标, 修改成这样: y 改成 MaxH, x 跟着改
                targetH = rule.MaxHeight;
                // The (int) cast truncates, so the derived side can come out one pixel short.
                targetW = (int)(targetH / myRatio);
            }
            else if (targetW > rule.MaxWidth && myRatio < pilerMaxRatio)
            {
                // x 超标, 修改成这样: x 改成 MaxW, y 跟着改
                targetW = rule.MaxWidth;
                targetH = (int)(targetW * myRatio);
            }
            else if (targetW < rule.MinWidth && myRatio >= multiMinRatio)
            {
                // x 小了, 修改成这样: x 改成 MinW, y 跟着变
                targetW = rule.MinWidth;
                targetH = (int)(targetW * myRatio);
            }
            else if (targetH < rule.MinHeight && myRatio < multiMinRatio)
            {
                // y 小了， 修改成这样： y 改成 MinH, x 跟着变
                targetH = rule.MinHeight;
                targetW = (int)(targetH / myRatio);
            }
            else
            {
                // No side is out of range, and the target keeps the current size, or the square
                // size under a square rule.
                Base.GLogger.Debug($"图片大小适合: {targetW}, {targetH}");
            }

            // Resize runs even when no branch changed the size, so a square rule still gets its
            // square target.
            await Resize(targetW, targetH);
            if (await MatchRule(rule))
            {
                return true;
            }

            // Revert discards the edited image, including any edit made before ApplyRule, leaving
            // the raw one.
            Revert();
            return false;
        }
    }
}
