// Stand-in for the PicaVoxel plugin: one voxel, its palette index in `data` (0 = empty).
using System;

namespace PicaVoxel
{
	[Serializable]
	public struct Voxel
	{
		public byte data;

		public bool Active { get { return data != 0; } }
	}
}
