// Stand-in for the PicaVoxel plugin: an integer voxel position (array coordinates), compared by value.
using System;
using UnityEngine;

namespace PicaVoxel
{
	[Serializable]
	public class PicaVoxelPoint
	{
		public int X;
		public int Y;
		public int Z;

		public static PicaVoxelPoint zero { get { return new PicaVoxelPoint(0, 0, 0); } }
		public static PicaVoxelPoint one { get { return new PicaVoxelPoint(1, 1, 1); } }

		public PicaVoxelPoint(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public PicaVoxelPoint(Vector3 position)
			: this((int)Math.Floor(position.x), (int)Math.Floor(position.y), (int)Math.Floor(position.z))
		{
		}

		public PicaVoxelPoint(PicaVoxelPoint other)
			: this(other.X, other.Y, other.Z)
		{
		}

		public static PicaVoxelPoint operator +(PicaVoxelPoint a, PicaVoxelPoint b)
		{
			return new PicaVoxelPoint(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static PicaVoxelPoint operator -(PicaVoxelPoint a, PicaVoxelPoint b)
		{
			return new PicaVoxelPoint(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static bool operator ==(PicaVoxelPoint a, PicaVoxelPoint b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (a is null || b is null)
			{
				return false;
			}
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(PicaVoxelPoint a, PicaVoxelPoint b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is PicaVoxelPoint p && this == p;
		}

		public override int GetHashCode()
		{
			return (X * 73856093) ^ (Y * 19349663) ^ (Z * 83492791);
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
}
