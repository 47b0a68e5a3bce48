using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using AppBase.ImageExt;
using AppBase.ItemAnalyze;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class ImageTests
    {
        /// <summary>A pool that expects its images at one size, as a host's pool does.</summary>
        class SizedPool : RichNetImagePool<ItemImage>
        {
            public SizedPool(int width, int height) { ExpectWidth = width; ExpectHeight = height; }
        }

        const string Main1 = "https://img.pddpic.com/g/100001/main1.png";

        [Fact]
        public Task PoolSharesOneDownloadResizesAndReleases() => Host.Run(async () =>
        {
            Sites.Merge("{\"images\":{\"" + Main1 + "\":[1200,900]}}");
            try
            {
                var pool = new SizedPool(400, 300);
                var image = pool.Create(Main1 + "?from=app");
                Assert.Same(image, pool.Create("https://img.pddpic.com/g/100001/main1.400x400.png"));
                Assert.Null(pool.Create("https://img.pddpic.com/a.gif"));
                Assert.Null(pool.Create(""));

                var other = new ItemImage { SrcUrl = image.SrcUrl, Pool = pool };
                var downloads = await Task.WhenAll(image.Download(), other.Download());
                Assert.Equal(new[] { true, true }, downloads);
                Assert.Same(image.Image, other.Image);
                Assert.Equal(new Size(400, 300), image.Image.Size);
                Assert.Equal(1200, image.Width);
                var raw = await image.ToBinary();
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, raw.Take(2));
                Assert.Equal(raw.Length, await image.GetCapacity());
                using (var sent = new Bitmap(new System.IO.MemoryStream(Convert.FromBase64String(await image.ToBase64()))))
                    Assert.Equal(new Size(400, 300), sent.Size);

                var bitmap = image.Image;
                image.Release();
                Assert.False(image.HasImage);
                Assert.Equal(400, bitmap.Width);
                other.Release();
                Assert.ThrowsAny<Exception>(() => bitmap.Width);
            }
            finally
            {
                Sites.Reset();
            }
        });

        [Fact]
        public async Task EditsAreUndoneAndRulesApplied()
        {
            var image = new RichImage();
            Assert.True(image.SetManagedImage(new Bitmap(1200, 900)));
            await image.Resize(600, 450);
            Assert.Equal("600,450", image.ToString());
            image.Revert();
            await image.SquareToMin();
            Assert.Equal("900,900", image.ToString());
            image.Revert();
            await image.SquareToMax();
            Assert.Equal("1200,1200", image.ToString());
            Assert.Equal(Color.White.ToArgb(), image.Image.GetPixel(0, 0).ToArgb());
            image.Revert();
            Assert.False(image.IsEdited);

            var square = new ImageRule { MinWidth = 400, MaxWidth = 800, MinHeight = 400, MaxHeight = 800, MaxCapacity = 1 << 20, NeedSquare = true };
            Assert.False(await image.MatchRule(square));
            Assert.True(await image.ApplyRule(square));
            Assert.Equal("800,800", image.ToString());

            var decoded = new RichImage();
            var png = new System.IO.MemoryStream();
            new Bitmap(40, 30).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            Assert.True(await decoded.SetBinary(png.ToArray()));
            var own = decoded.Image;
            decoded.Release();
            Assert.ThrowsAny<Exception>(() => own.Width); // decoded from bytes: its own bitmap, released with it

            var wide = new RichImage();
            wide.SetManagedImage(new Bitmap(1200, 600));
            Assert.False(await wide.ApplyRule(square));
            Assert.False(wide.IsEdited);
            var tiny = new ImageRule { MinWidth = 100, MaxWidth = 2000, MinHeight = 100, MaxHeight = 2000, MaxCapacity = 10 };
            Assert.False(await wide.ApplyRule(tiny));
            Assert.Equal("1200,600", wide.ToString());
        }

        [Fact]
        public Task ItemCreatesDownloadsAndReleasesItsImages() => Host.Run(async () =>
        {
            var ret = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Default);
            var item = ret.Result;
            item.CreateAllImages(new ItemImagePool());
            Assert.Equal(2, item.Gallerys.Count);
            Assert.Single(item.Details);
            Assert.Same(item.SkuProducts[0].Image, item.SkuProducts[1].Image);
            var images = item.GetAllImages();
            Assert.Equal(5, images.Count);
            Assert.All(await Task.WhenAll(images.Select(i => i.Download())), Assert.True);
            Assert.All(images, i => Assert.Equal(800, i.Width));
            item.ReleaseImage();
            Assert.All(images, i => Assert.False(i.HasImage));
        });
    }
}
