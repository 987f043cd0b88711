/*
 * Sorts vertices into a uniform grid of axis-aligned bins over a bounding box so nearby points can
 * be looked up bin by bin. The constructor picks the bins per axis from the vertex count and
 * InitializeBins lays them out in one flat list with x varying fastest, then y, then z; AddPoint
 * and the index helpers all rely on that order, linear index x + y*n + z*n*n.
 */
using Velletra.Base.Math;
using System;
using System.Collections.Generic;

namespace Velletra.Base.Graphics
{
	
	public class PointLocator
	{
		private List<Bin> bins;
		private float xwidthinv;
		private float ywidthinv;
		private float zwidthinv;
		private int numaxisbins;
		private Float3 bboxmin;
		private Float3 bboxmax;
		
		
		public PointLocator(int numverts, Float3 min, Float3 max)
		{
			//get a reasonable number of axis-aligned bins in x,y,z
			float tmp = (float)System.Math.Pow(numverts, 1.0 / 3.0);
			// One more than the whole part of the cube root: 30 vertices give a cube root near
			// 3.1, so 4 bins per axis and 64 bins.
			numaxisbins = (int)tmp + 1;

			//construct the bins
			bins = new List<Bin>(numaxisbins*numaxisbins*numaxisbins);

			InitializeBins(min, max);
		}

		private void InitializeBins(Float3 min, Float3 max)
		{
			bboxmin = min;
			bboxmax = max;
			
			//calculate bin widths
			float xspan = (bboxmax.X - bboxmin.X + 0.00004f)/(float)(numaxisbins);
			float yspan = (bboxmax.Y - bboxmin.Y + 0.00004f)/(float)(numaxisbins);
			float zspan = (bboxmax.Z - bboxmin.Z + 0.00004f)/(float)(numaxisbins);
			
			//assign ranges
			float curx = bboxmin.X;
			float cury = bboxmin.Y;
			float curz = bboxmin.Z;
			for(int wz=0;wz<numaxisbins;wz++)
			{
				for(int wy=0;wy<numaxisbins;wy++)
				{
					for(int wx=0;wx<numaxisbins;wx++)
					{
						Bin thisbin = new Bin();
						
						thisbin.Xmin = curx;
						curx+=xspan;
						thisbin.Xmax = curx;
						
						thisbin.Ymin = cury;
						thisbin.Ymax = cury + yspan;
						
						thisbin.Zmin = curz;
						thisbin.Zmax = curz + zspan;
						
						bins.Add(thisbin);
					}
					
					//reset x value for next row
					curx = bboxmin.X;
					cury+=yspan;
				}
				
				//reset y value for next slice
				cury = bboxmin.Y;
				curz+=zspan;
			}
			
			//cache inverses to avoid divides later
			xwidthinv = 1.0f/xspan;
			ywidthinv = 1.0f/yspan;
			zwidthinv = 1.0f/zspan;
		}

		public List<Bin> Bins
		{
			get { return bins; }
			set { bins = value; }
		}
		
		public Bin AddPoint(Float3 vert, int vertindex)
		{
			// Truncating the scaled offset gives the axis index; only the top end is clamped, so
			// the vertex must not lie a bin width or more below the min corner.
			int x = (int)((vert.X - bboxmin.X)*xwidthinv);
			int y = (int)((vert.Y - bboxmin.Y)*ywidthinv);
			int z = (int)((vert.Z - bboxmin.Z)*zwidthinv);
			
			if(x>=numaxisbins)
				x=numaxisbins-1;
			if(y>=numaxisbins)
				y=numaxisbins-1;
			if(z>=numaxisbins)
				z=numaxisbins-1;
			
			Bin bin = bins[x + y*numaxisbins + z*numaxisbins*numaxisbins];
			bin.Points.Add(vertindex);
			return bin;
		}
		
		
		/// <summary>
		/// A distance exactly equal to epsilon still counts as a match.
		/// </summary>
		internal bool CheckVertexMatching(Float3 thisvert, Float3 thatvert, float epsilon)
		{
			//check that the distance is inside epsilon characteristic length
			float dist = Float3.Distance(thisvert, thatvert);
			
			return dist<=epsilon;
		}
		
		//--------------------------------------------------------------------
		// given a bin index, get the list of bins to compare against
		public List<Bin> GetCompareBins(int index, Float3 vert, List<Bin> comparebins)
		{
			// Empties and refills the caller's list so one list can be reused across calls; only
			// the given bin itself is added.
			comparebins.Clear();
			
			float binxwidth = (bins[index].Xmax - bins[index].Xmin)*0.5f;
			float binywidth = (bins[index].Ymax - bins[index].Ymin)*0.5f;
			float binzwidth = (bins[index].Zmax - bins[index].Zmin)*0.5f;
			
			int thisxindex = GetBinXIndex(index);
			int thisyindex = GetBinYIndex(index);
			int thiszindex = GetBinZIndex(index);
			
			comparebins.Add(bins[GetBinLinearIndex(thisxindex,thisyindex,thiszindex)]); //this bin
			
			return comparebins;
		}
		
		
		//--------------------------------------------------------------------
		// see if the given axis index lies outside the range of bins
		internal bool TestMaxMinBin(int index)
		{
			// True when the axis index falls outside 0..n-1: with 4 bins, -1 and 4 give true and 2
			// gives false.
			int clamped = System.Math.Min(numaxisbins-1,index);
			clamped = System.Math.Max(0,clamped);
			
			return index != clamped;
		}
		
		/// <summary>
		/// These invert GetBinLinearIndex: with 4 bins, index 27 gives x 3, y 2 and z 1, since 3 +
		/// 2*4 + 1*16 = 27.
		/// </summary>
		internal int GetBinXIndex(int index)
		{
			return index % numaxisbins;
		}
		internal int GetBinYIndex(int index)
		{
			return (index / (numaxisbins)) % numaxisbins;
		}
		internal int GetBinZIndex(int index)
		{
			return (index / (numaxisbins*numaxisbins)) % numaxisbins;
		}
		internal int GetBinLinearIndex(int xindex, int yindex, int zindex)
		{
			return xindex + yindex*numaxisbins + zindex*numaxisbins*numaxisbins;
		}
		internal bool IsXMinBin(int index)
		{
			if(index % numaxisbins == 0)
				return true;
			
			return false;
		}
		internal bool IsXMaxBin(int index)
		{
			if(index % numaxisbins == numaxisbins-1)
				return true;
			
			return false;
		}
		public bool IsYMinBin(int index)
		{
			// A position within the z slice below n means the first y row; IsYMaxBin tests the
			// last row the same way.
			return index % (numaxisbins*numaxisbins) < numaxisbins;
		}
		internal bool IsYMaxBin(int index)
		{
			return index % (numaxisbins*numaxisbins) >= numaxisbins*numaxisbins-numaxisbins;
		}
		internal bool IsZMinBin(int index)
		{
			// The first n*n bins form the z = 0 slice; IsZMaxBin tests the last slice.
			if(index>=0 && index<numaxisbins*numaxisbins)
				return true;
			
			return false;
		}
		internal bool IsZMaxBin(int index)
		{
			if(index>=numaxisbins*numaxisbins*numaxisbins-numaxisbins*numaxisbins &&
			   index<numaxisbins*numaxisbins*numaxisbins)
				return true;
			
			return false;
		}

		
		//====================================================================
		// structure for each bin that holds a bunch of points
		public class Bin
		{
			/// <summary>
			/// Bounds of one grid cell and the indices of the vertices AddPoint placed in it; the
			/// constructor creates the list.
			/// </summary>
			private List<int> points;
			private float xmin;
			private float xmax;
			private float ymin;
			private float ymax;
			private float zmin;
			private float zmax;
			
			public List<int> Points
			{
				get { return points; }
				set { points = value; }
			}
			public float Xmin
			{
				get { return xmin; }
				set { xmin = value; }
			}
			public float Xmax
			{
				get { return xmax; }
				set { xmax = value; }
			}
			public float Ymin
			{
				get { return ymin; }
				set { ymin = value; }
			}
			public float Ymax
			{
				get { return ymax; }
				set { ymax = value; }
			}
			public float Zmin
			{
				get { return zmin; }
				set { zmin = value; }
			}
			public float Zmax
			{
				get { return zmax; }
				set { zmax = value; }
			}
			
			public Bin()
			{
				points = new List<int>();
			}
		}

	}
}
