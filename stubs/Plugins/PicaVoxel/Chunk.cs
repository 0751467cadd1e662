// Stand-in for the PicaVoxel plugin: a renderer chunk of a frame; without a renderer it only knows whether its voxels are empty.
using UnityEngine;

namespace PicaVoxel
{
	public class Chunk : MonoBehaviour
	{
		internal Frame frame;
		internal int originX, originY, originZ;
		internal int sizeX, sizeY, sizeZ;

		public bool IsEmpty
		{
			get
			{
				if (frame == null || frame.Voxels == null)
				{
					return true;
				}
				int maxX = Mathf.Min(originX + sizeX, frame.XSize);
				int maxY = Mathf.Min(originY + sizeY, frame.YSize);
				int maxZ = Mathf.Min(originZ + sizeZ, frame.ZSize);
				for (int z = originZ; z < maxZ; z++)
				{
					for (int y = originY; y < maxY; y++)
					{
						for (int x = originX; x < maxX; x++)
						{
							if (frame.Voxels[frame.Index(x, y, z)].Active)
							{
								return false;
							}
						}
					}
				}
				return true;
			}
		}
	}
}
