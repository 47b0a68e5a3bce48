namespace AppBase.ImageExt
{
    using System.Threading.Tasks;
    using AForge.Imaging.Filters;

    public partial class RichImage
    {
        /// <summary>
        /// 缩放到指定大小, 作为一次编辑(Revert可撤销)
        /// </summary>
        public async Task Resize(int width, int height)
        {
            if (!HasImage)
            {
                return;
            }
            Image = new ResizeBilinear(width, height).Apply(Image);
        }
    }
}
