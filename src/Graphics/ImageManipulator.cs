/*
 * Per-pixel operations on Image2D: combining two images, mapping colors, summing a filter window,
 * generating from normalized coordinates, resizing, copying, packing four images into quadrants,
 * and byte-level flips. The pixel loops run x outer and y inner. Most methods write into a new
 * Image2D, but ModifyImageInline, FlipRBInline and FlipImageY change the image they are given.
 * CombineImages calls ResizeImage, and ResizeImage uses the same index-to-[0,1] mapping as
 * GenerateImage. The byte-level methods treat ImageData as 4 bytes per pixel, stored row by row
 * along y.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
	public static class ImageManipulator
	{
		public delegate Color4F CombineColorDelegate(Color4F a, Color4F b);
		public delegate Color4F ModifyColorDelegate(Color4F a);
		public delegate Color4 ModifyColorBytesDelegate(Color4 a);
		/// <summary>
		/// The offset is the sample's position relative to the pixel being filtered, each component
		/// running from -filterSize to filterSize.
		/// </summary>
		public delegate Color4F FilterColorDelegate(Color4F a, Int2 offset);
		public delegate Color4F GenerateColorFloatDelegate(Float2 uv);
		
		public static Image2D CombineImages(Image2D a, Image2D b, CombineColorDelegate op)
		{
			// Only b is resampled, so the result always has a's size.
			if(a.Resolution != b.Resolution)
			{
				b = ResizeImage(b, a.Resolution);
			}
			var ret = new Image2D(a.Resolution);

			for (int x = 0; x < a.Resolution.x; x++)
				for (int y = 0; y < a.Resolution.y; y++)
					ret.SetPixel(x, y, op(a.GetPixelF(x, y), b.GetPixelF(x, y)));

			return ret;
		}

		/// <summary>
		/// Results are written back into a, and each new color depends only on that pixel's old
		/// color, so the scan order does not change the outcome.
		/// </summary>
		public static void ModifyImageInline(Image2D a, ModifyColorDelegate op)
		{
			for (int x = 0; x < a.Resolution.x; x++)
				for (int y = 0; y < a.Resolution.y; y++)
					a.SetPixel(x, y, op(a.GetPixelF(x, y)));
		}

		public static Image2D ModifyImage(Image2D a, ModifyColorDelegate op)
		{
			var ret = new Image2D(a.Resolution);
			
			for (int x = 0; x < a.Resolution.x; x++)
				for (int y = 0; y < a.Resolution.y; y++)
					ret.SetPixel(x, y, op(a.GetPixelF(x, y)));

			return ret;
		}

		public static Image2D ModifyImage(Image2D a, ModifyColorBytesDelegate op)
		{
			var ret = new Image2D(a.Resolution);
			
			for (int x = 0; x < a.Resolution.x; x++)
				for (int y = 0; y < a.Resolution.y; y++)
					ret.SetPixel(x, y, op(a.GetPixel(x, y)));

			return ret;
		}
		
		public static Image2D FilterImage(Image2D a, int filterSize, FilterColorDelegate op)
		{
			var imageOut = new Image2D(a.Resolution);

			for (int x = 0; x < a.Resolution.x; x++)
			for (int y = 0; y < a.Resolution.y; y++)
			{
				// The window sum starts at black and adds op's result for every offset without
				// dividing, so op must apply any weights. For example, filterSize 1 gives 9
				// samples. Output goes to a separate image, so filtered pixels are never read
				// back.
				Color4F c = Color4F.Black;
				
				for(int i = -filterSize; i <= filterSize; i++)
				for (int j = -filterSize; j <= filterSize; j++)
				{
					Color4F px = a.GetPixelF(x + i, y + j);
					c += op(px, new Int2(i, j));
				}
				
				imageOut.SetPixel(x, y, c);
			}

			return imageOut;
		}

		public static Image2D GenerateImage(Int2 resolution, GenerateColorFloatDelegate op)
		{
			var imageOut = new Image2D(resolution);

			for (int x = 0; x < resolution.x; x++)
			{
				// Dividing by (resolution - 1) maps the last column to u = 1 exactly, e.g. width 5
				// gives u = 0, 0.25, 0.5, 0.75, 1. A width of 1 gives u = 0.
				float u = (float)x / System.Math.Max(resolution.x - 1, 1);
				for (int y = 0; y < resolution.y; y++)
				{
					float v = (float)y / System.Math.Max(resolution.y - 1, 1);
					imageOut.SetPixel(x, y, op(new Float2(u, v)));
				}
			}

			return imageOut;
		}

		public static Image2D ResizeImage(Image2D image, Int2 newResolution)
		{
			var imageOut = new Image2D(newResolution);

			for (int x = 0; x < newResolution.x; x++)
			{
				// The first and last output pixels sample at u or v = 0 and 1, the edges of the
				// source.
				float u = (float)x / System.Math.Max(newResolution.x - 1, 1);
				for (int y = 0; y < newResolution.y; y++)
				{
					float v = (float)y / System.Math.Max(newResolution.y - 1, 1);
					imageOut.SetPixel(x, y, image.GetBilinearSample(u, v));
				}
			}

			return imageOut;
		}		
		
		public static Image2D CopyImage(Image2D image)
		{
			// Array Clone gives the copy its own byte buffer, so pixel writes to the copy do not
			// reach the source.
			return new Image2D(image.Resolution, image.ImageData.Clone() as byte[]);
		}

		public static Image2D CombineIntoQuadrants(Image2D im00, Image2D im01, Image2D im10, Image2D im11)
		{
			// The size is taken from im00, or from im11 if im00 is null. Each quarter reads its
			// source at every second pixel through GetQuadPixelAverage. The first digit of a name
			// picks the x half and the second picks the y half.
			var imOut = new Image2D(im00 != null ? im00.Resolution : im11.Resolution);
			if (im00 != null)
				for (int x = 0; x < imOut.Resolution.x / 2; x++)
				for (int y = 0; y < imOut.Resolution.y / 2; y++)
					imOut.SetPixel(x, y, im00.GetQuadPixelAverage(x * 2, y * 2));

			if (im10 != null)
				for (int x = 0; x < imOut.Resolution.x / 2; x++)
				for (int y = 0; y < imOut.Resolution.y / 2; y++)
					imOut.SetPixel(imOut.Resolution.x / 2 + x, y, im10.GetQuadPixelAverage(x * 2, y * 2));

			if (im01 != null)
				for (int x = 0; x < imOut.Resolution.x / 2; x++)
				for (int y = 0; y < imOut.Resolution.y / 2; y++)
					imOut.SetPixel(x, imOut.Resolution.y / 2 + y, im01.GetQuadPixelAverage(x * 2, y * 2));

			if (im11 != null)
				for (int x = 0; x < imOut.Resolution.x / 2; x++)
				for (int y = 0; y < imOut.Resolution.y / 2; y++)
					imOut.SetPixel(imOut.Resolution.x / 2 + x, imOut.Resolution.y / 2 + y, im11.GetQuadPixelAverage(x * 2, y * 2));

			return imOut;
		}
		
		public static void FlipRBInline(Image2D image)
		{
			// vol is the total byte count, so a 2x2 image gives 16 bytes and 4 swaps of each
			// pixel's first and third byte.
			int vol = image.Resolution.x * image.Resolution.y * 4;
			
			for (int i = 0; i < vol; i += 4)
			{
				byte tmp = image.ImageData[i];
				image.ImageData[i] = image.ImageData[i + 2];
				image.ImageData[i + 2] = tmp;
			}
		}
		
		public static Image2D FlipImageY(Image2D a) 
		{
            int halfh = a.Resolution.y / 2;
            int w = a.Resolution.x * 4;

            byte[] tmpRow = new byte[w];

            // Rows are swapped in place and the same instance is returned. With height 5, rows 0
            // and 4 swap, then 1 and 3, and row 2 stays. tmpRow keeps row i so it survives the
            // overwrite.
            for (int i = 0; i < halfh; i++)
            {
                int j = i * a.Resolution.x * 4;
                int k = (a.Resolution.y - 1 - i) * a.Resolution.x * 4;

                Array.Copy(a.ImageData, j, tmpRow, 0, w);
                Array.Copy(a.ImageData, k, a.ImageData, j, w);
                Array.Copy(tmpRow, 0, a.ImageData, k, w);
            }
            
            return a;
        }
	}
}
