/*
 * Wraps an RGBA pixel buffer owned elsewhere and reached through a raw pointer. ResolveToImage2D
 * copies the bytes into a managed Image2D.
 */
using Velletra.Base.Math;
using System;
using System.Runtime.InteropServices;

namespace Velletra.Base.Graphics
{
    public class Image2DUnmanaged : IImage2D
    {
        // Owned and managed by the producer.  Do not delete pointer.
        // DirectX 11 format R8G8B8A8_UNORM (b\so 8 bits per channel)
        public IntPtr ImageDataPtr;

        public Int2 Resolution { get; set; }

        public Image2DUnmanaged(Int2 res, IntPtr imageData)
        {
            Resolution = res;
            ImageDataPtr = imageData;
        }

        public void ResolveToImage2D(ref Image2D im)
        {
            // Reuses the caller's Image2D only when its resolution matches. Otherwise it copies
            // width * height * 4 bytes into a new array and replaces im.
            if (im == null || im.Resolution.x != Resolution.x || im.Resolution.y != Resolution.y)
            {
                byte[] copiedData = new byte[Resolution.x * Resolution.y * 4];
                Marshal.Copy(ImageDataPtr, copiedData, 0, copiedData.Length);
                im = new Image2D(Resolution, copiedData);
            }
            else
            {
                Marshal.Copy(ImageDataPtr, im.ImageData, 0, im.ImageData.Length);
            }
        }
    }
}
