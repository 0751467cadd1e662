// Stand-in for the PicaVoxel plugin: an inclusive box of voxel positions, corners kept as min and max.
using System;

namespace PicaVoxel
{
	[Serializable]
	public class PicaVoxelBox
	{
		public PicaVoxelPoint BottomLeftFront;
		public PicaVoxelPoint TopRightBack;

		public PicaVoxelBox(PicaVoxelPoint corner1, PicaVoxelPoint corner2)
			: this(corner1.X, corner1.Y, corner1.Z, corner2.X, corner2.Y, corner2.Z)
		{
		}

		public PicaVoxelBox(int x1, int y1, int z1, int x2, int y2, int z2)
		{
			BottomLeftFront = new PicaVoxelPoint(Math.Min(x1, x2), Math.Min(y1, y2), Math.Min(z1, z2));
			TopRightBack = new PicaVoxelPoint(Math.Max(x1, x2), Math.Max(y1, y2), Math.Max(z1, z2));
		}

		public PicaVoxelBox(PicaVoxelBox other)
			: this(other.BottomLeftFront, other.TopRightBack)
		{
		}

		// Number of voxels along each axis (both corners included).
		public PicaVoxelPoint GetSize()
		{
			return TopRightBack - BottomLeftFront + PicaVoxelPoint.one;
		}

		public PicaVoxelPoint GetSizeMinusOne()
		{
			return TopRightBack - BottomLeftFront;
		}

		// The smallest box holding both the box and the point.
		public static PicaVoxelBox operator +(PicaVoxelBox box, PicaVoxelPoint point)
		{
			return new PicaVoxelBox(
				Math.Min(box.BottomLeftFront.X, point.X), Math.Min(box.BottomLeftFront.Y, point.Y), Math.Min(box.BottomLeftFront.Z, point.Z),
				Math.Max(box.TopRightBack.X, point.X), Math.Max(box.TopRightBack.Y, point.Y), Math.Max(box.TopRightBack.Z, point.Z));
		}

		public override string ToString()
		{
			return BottomLeftFront + "-" + TopRightBack;
		}
	}
}
