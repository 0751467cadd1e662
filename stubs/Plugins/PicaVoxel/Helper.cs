// Stand-in for the PicaVoxel plugin: copying voxels between flat arrays and finding free space.
using UnityEngine;

namespace PicaVoxel
{
	public static class Helper
	{
		// Copies the part of the whole source that fits into the destination.
		public static void CopyVoxelsInBox(ref Voxel[] source, ref Voxel[] dest, PicaVoxelPoint sourceSize, PicaVoxelPoint destSize)
		{
			PicaVoxelBox box = new PicaVoxelBox(0, 0, 0, sourceSize.X - 1, sourceSize.Y - 1, sourceSize.Z - 1);
			CopyVoxelsInBox(ref source, ref dest, box, box, sourceSize, destSize);
		}

		// Copies sourceBox of source into dest starting at destBox's corner; cells outside either
		// array are skipped. With activeOnly, empty source cells leave the destination unchanged.
		public static void CopyVoxelsInBox(ref Voxel[] source, ref Voxel[] dest, PicaVoxelBox sourceBox, PicaVoxelBox destBox,
			PicaVoxelPoint sourceSize, PicaVoxelPoint destSize, bool activeOnly = false)
		{
			if (source == null || dest == null || sourceBox == null || destBox == null)
			{
				return;
			}
			PicaVoxelPoint offset = destBox.BottomLeftFront - sourceBox.BottomLeftFront;
			for (int z = sourceBox.BottomLeftFront.Z; z <= sourceBox.TopRightBack.Z; z++)
			{
				int dz = z + offset.Z;
				if (z < 0 || z >= sourceSize.Z || dz < 0 || dz >= destSize.Z)
				{
					continue;
				}
				for (int y = sourceBox.BottomLeftFront.Y; y <= sourceBox.TopRightBack.Y; y++)
				{
					int dy = y + offset.Y;
					if (y < 0 || y >= sourceSize.Y || dy < 0 || dy >= destSize.Y)
					{
						continue;
					}
					for (int x = sourceBox.BottomLeftFront.X; x <= sourceBox.TopRightBack.X; x++)
					{
						int dx = x + offset.X;
						if (x < 0 || x >= sourceSize.X || dx < 0 || dx >= destSize.X)
						{
							continue;
						}
						int si = x + sourceSize.X * (y + sourceSize.Y * z);
						int di = dx + destSize.X * (dy + destSize.Y * dz);
						if (si >= source.Length || di >= dest.Length || (activeOnly && !source[si].Active))
						{
							continue;
						}
						dest[di] = source[si];
					}
				}
			}
		}

		// The empty box of boxSize whose centre is nearest the volume's centre, or null if none fits.
		public static PicaVoxelBox GetCentralEmptyBox(ref Voxel[] voxels, PicaVoxelPoint volumeSize, PicaVoxelPoint boxSize)
		{
			int sx = volumeSize.X, sy = volumeSize.Y, sz = volumeSize.Z;
			if (voxels == null || boxSize.X > sx || boxSize.Y > sy || boxSize.Z > sz || boxSize.X <= 0 || boxSize.Y <= 0 || boxSize.Z <= 0)
			{
				return null;
			}
			// sum[x, y, z] = number of active voxels with all coordinates below x, y, z.
			int px = sx + 1, py = sy + 1;
			int[] sum = new int[px * py * (sz + 1)];
			for (int z = 1; z <= sz; z++)
			{
				for (int y = 1; y <= sy; y++)
				{
					for (int x = 1; x <= sx; x++)
					{
						int i = (x - 1) + sx * ((y - 1) + sy * (z - 1));
						int own = i < voxels.Length && voxels[i].Active ? 1 : 0;
						sum[x + px * (y + py * z)] = own
							+ sum[(x - 1) + px * (y + py * z)] + sum[x + px * ((y - 1) + py * z)] + sum[x + px * (y + py * (z - 1))]
							- sum[(x - 1) + px * ((y - 1) + py * z)] - sum[(x - 1) + px * (y + py * (z - 1))] - sum[x + px * ((y - 1) + py * (z - 1))]
							+ sum[(x - 1) + px * ((y - 1) + py * (z - 1))];
					}
				}
			}
			PicaVoxelBox best = null;
			float bestDistance = float.MaxValue;
			Vector3 centre = new Vector3(sx, sy, sz) * 0.5f;
			for (int z = 0; z + boxSize.Z <= sz; z++)
			{
				for (int y = 0; y + boxSize.Y <= sy; y++)
				{
					for (int x = 0; x + boxSize.X <= sx; x++)
					{
						Vector3 boxCentre = new Vector3(x + boxSize.X * 0.5f, y + boxSize.Y * 0.5f, z + boxSize.Z * 0.5f);
						float distance = (boxCentre - centre).sqrMagnitude;
						if (distance >= bestDistance)
						{
							continue;
						}
						int x1 = x + boxSize.X, y1 = y + boxSize.Y, z1 = z + boxSize.Z;
						int count = sum[x1 + px * (y1 + py * z1)]
							- sum[x + px * (y1 + py * z1)] - sum[x1 + px * (y + py * z1)] - sum[x1 + px * (y1 + py * z)]
							+ sum[x + px * (y + py * z1)] + sum[x + px * (y1 + py * z)] + sum[x1 + px * (y + py * z)]
							- sum[x + px * (y + py * z)];
						if (count == 0)
						{
							bestDistance = distance;
							best = new PicaVoxelBox(x, y, z, x1 - 1, y1 - 1, z1 - 1);
						}
					}
				}
			}
			return best;
		}
	}
}
