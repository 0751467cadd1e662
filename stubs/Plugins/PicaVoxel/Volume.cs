// Stand-in for the PicaVoxel plugin: a voxel volume (sizes, shared palette, frames as child objects) with save/load of its data.
using System.Collections.Generic;
using UnityEngine;

namespace PicaVoxel
{
	public class Volume : MonoBehaviour
	{
		public int XSize = 40;
		public int YSize = 40;
		public int ZSize = 40;
		public float VoxelSize = 1f;
		public int XChunkSize = 16;
		public int YChunkSize = 16;
		public int ZChunkSize = 16;
		// Local offset of the volume's origin from its transform.
		public Vector3 Pivot = Vector3.zero;
		public List<Frame> Frames = new List<Frame>();
		public int CurrentFrame;

		// The shared palette: voxel data is an index into these (0 = empty).
		public static Color32[] PaletteColors = NewPalette();
		public static byte[] PaletteMetallic = new byte[256];
		public static byte[] PaletteSmoothness = new byte[256];
		public static int[] PaletteRefCount = new int[256];

		private GameObject _framePrefab;

		private static Color32[] NewPalette()
		{
			Color32[] colors = new Color32[256];
			// Slot 0 is the empty voxel's: it has no colour, so no colour is found there.
			for (int i = 1; i < colors.Length; i++)
			{
				colors[i] = new Color32(255, 255, 255, 255);
			}
			return colors;
		}

		// An inactive object carrying an empty Frame, to be cloned with Instantiate.
		public GameObject FramePrefab
		{
			get
			{
				if (_framePrefab == null)
				{
					_framePrefab = new GameObject("FramePrefab");
					_framePrefab.AddComponent<Frame>();
					_framePrefab.SetActive(false);
				}
				return _framePrefab;
			}
			set { _framePrefab = value; }
		}

		public Frame GetCurrentFrame()
		{
			if (Frames == null)
			{
				Frames = new List<Frame>();
			}
			Frames.RemoveAll(f => f == null);
			if (Frames.Count == 0)
			{
				GameObject go = new GameObject("Frame");
				go.transform.SetParent(transform, false);
				Frame frame = go.AddComponent<Frame>();
				frame.ParentVolume = this;
				frame.XSize = XSize;
				frame.YSize = YSize;
				frame.ZSize = ZSize;
				frame.GenerateNewFrame();
				Frames.Add(frame);
			}
			CurrentFrame = Mathf.Clamp(CurrentFrame, 0, Frames.Count - 1);
			return Frames[CurrentFrame];
		}

		// Empties the volume at the new size, keeping a single frame.
		public void CreateNew(int xSize, int ySize, int zSize, bool updateMesh = false)
		{
			XSize = xSize;
			YSize = ySize;
			ZSize = zSize;
			Frame frame = GetCurrentFrame();
			for (int i = Frames.Count - 1; i >= 0; i--)
			{
				if (Frames[i] != frame)
				{
					Destroy(Frames[i].gameObject);
					Frames.RemoveAt(i);
				}
			}
			CurrentFrame = 0;
			frame.ParentVolume = this;
			frame.XSize = xSize;
			frame.YSize = ySize;
			frame.ZSize = zSize;
			frame.GenerateNewFrame();
		}

		public bool IsEmpty()
		{
			return GetCurrentFrame().IsEmpty();
		}

		// The volume's size, the shared palette and the current frame's voxels (see Frame.Write).
		public byte[] SaveForSerialize()
		{
			Frame frame = GetCurrentFrame();
			RecountPalette(frame.Voxels);
			return Frame.Write(frame.XSize, frame.YSize, frame.ZSize, frame.Voxels);
		}

		// Reads what SaveForSerialize wrote: resizes the volume and replaces the palette and voxels.
		public void LoadMainVolume(byte[] data)
		{
			Frame.Read(data, out int x, out int y, out int z, out Color32[] colors, out byte[] metallic, out byte[] smoothness, out Voxel[] voxels);
			PaletteColors = colors;
			PaletteMetallic = metallic;
			PaletteSmoothness = smoothness;
			CreateNew(x, y, z);
			GetCurrentFrame().Voxels = voxels;
			RecountPalette(voxels);
			UpdateAllChunks();
		}

		private static void RecountPalette(Voxel[] voxels)
		{
			int[] counts = new int[256];
			if (voxels != null)
			{
				foreach (Voxel v in voxels)
				{
					counts[v.data]++;
				}
			}
			counts[0] = 0;
			PaletteRefCount = counts;
		}

		public Voxel? GetVoxelAtArrayPosition(PicaVoxelPoint pos, bool fromEditing = false)
		{
			return GetCurrentFrame().GetVoxelAtArrayPosition(pos, fromEditing);
		}

		public void SetVoxelAtArrayPosition(PicaVoxelPoint pos, Voxel voxel, bool updateImmediately = false)
		{
			GetCurrentFrame().SetVoxelAtArrayPosition(pos, voxel, updateImmediately);
		}

		public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel)
		{
			GetCurrentFrame().SetVoxelAtArrayPosition(x, y, z, voxel);
		}

		public Voxel? GetVoxelAtWorldPosition(Vector3 worldPos)
		{
			return GetCurrentFrame().GetVoxelAtWorldPosition(worldPos);
		}

		public void SetVoxelAtWorldPosition(Vector3 worldPos, Voxel voxel)
		{
			GetCurrentFrame().SetVoxelAtWorldPosition(worldPos, voxel);
		}

		public Vector3 GetVoxelWorldPosition(int x, int y, int z)
		{
			return GetCurrentFrame().GetVoxelWorldPosition(x, y, z);
		}

		public PicaVoxelPoint GetVoxelArrayPosition(Vector3 worldPos)
		{
			return GetCurrentFrame().GetVoxelArrayPosition(worldPos);
		}

		public Vector3 GetVoxelPosition(Vector3 worldPos)
		{
			return GetCurrentFrame().GetVoxelPosition(worldPos);
		}

		// There is no renderer to rebuild.
		public void UpdateChunks(bool immediate)
		{
		}

		public void UpdateAllChunks()
		{
		}
	}
}
