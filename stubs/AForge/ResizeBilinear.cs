// Stand-in for AForge.Imaging.Filters.ResizeBilinear (AForge.NET): resizes with System.Drawing's bilinear interpolation.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace AForge.Imaging.Filters
{
    public class ResizeBilinear
    {
        private readonly int NewWidth;
        private readonly int NewHeight;

        public ResizeBilinear(int newWidth, int newHeight)
        {
            NewWidth = newWidth;
            NewHeight = newHeight;
        }

        public Bitmap Apply(Bitmap image)
        {
            var result = new Bitmap(NewWidth, NewHeight);
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.Bilinear;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.DrawImage(image, 0, 0, NewWidth, NewHeight);
            }
            return result;
        }
    }
}
