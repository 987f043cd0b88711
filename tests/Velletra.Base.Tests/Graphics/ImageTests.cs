/*
 * Checks Image2D round trips and the manipulator helpers: resizing, in-place vertical flip, a
 * write and read through raw binary streams, gradient generation, and copying an unmanaged pixel
 * buffer into a managed image.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Velletra.Base.Graphics;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class ImageTests
    {
        [Fact]
        public void ResizesFlipsAndRoundTripsAnImage()
        {
            var im = new Image2D(new Int2(2, 2));
            im.Fill(new Color4F(0, 0, 0, 1));
            im.SetPixel(1, 0, Color4.White);
            var big = ImageManipulator.ResizeImage(im, new Int2(4, 4));
            // The white pixel at x = 1 of 2 scales to the right column, so it shows at x = 3 of 4.
            Assert.Equal(Color4.White, big.GetPixel(3, 0));

            // The flip works in place and returns the same image, moving row 0 to row 1.
            Assert.Same(im, ImageManipulator.FlipImageY(im));
            Assert.Equal(Color4.White, im.GetPixel(1, 1));

            var ms = new MemoryStream();
            im.Write(new RawBinaryWriter(ms));
            var back = Image2D.ReadFrom(new RawBinaryReader(new MemoryStream(ms.ToArray())));
            Assert.Equal(im.Resolution, back.Resolution);
            Assert.Equal(im.ImageData, back.ImageData);
        }

        [Fact]
        public void GeneratesAGradient()
        {
            var g = ImageManipulator.GenerateImage(new Int2(3, 1), uv => new Color4F(uv.x, 0, 0, 1));
            // Across 3 pixels u steps 0, 0.5 and 1, so the red byte is 0, 127 from 127.5, and 255.
            Assert.Equal(new byte[] { 0, 127, 255 }, Enumerable.Range(0, 3).Select(x => g.GetPixel(x, 0).r));
        }

        [Fact]
        public void UnmanagedImageResolvesToTheSamePixels()
        {
            byte[] bytes = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            // Pinning keeps the address steady while the unmanaged image reads from it; the
            // finally block frees the handle.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // 16 bytes cover 2 by 2 pixels of 4 bytes each.
                var u = new Image2DUnmanaged(new Int2(2, 2), handle.AddrOfPinnedObject());
                Image2D im = null;
                // With a null image passed in, the call creates one holding the same bytes.
                u.ResolveToImage2D(ref im);
                Assert.Equal(bytes, im.ImageData);
            }
            finally { handle.Free(); }
        }
    }
}
