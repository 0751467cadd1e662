// Stand-in for the PicaVoxel plugin: one frame of a volume, holding the voxel array (x fastest: x + XSize * (y + YSize * z)).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace PicaVoxel
{
	public class Frame : MonoBehaviour
	{
		public Volume ParentVolume;
		public int XSize = 40;
		public int YSize = 40;
		public int ZSize = 40;
		public Voxel[] Voxels;
		// While not null, writes go here (staged edits) instead of into Voxels.
		public Voxel[] EditingVoxels;

		// The palette the last Deserialize read, used by AdjustToCurrentPalette.
		private Color32[] _loadedColors;
		private byte[] _loadedMetallic;
		private byte[] _loadedSmoothness;

		private Chunk[,,] _chunks;
		private Frame _chunksOwner;
		private GameObject _chunkHolder;

		private float VoxelSize { get { return ParentVolume != null ? ParentVolume.VoxelSize : 1f; } }
		private Vector3 Pivot { get { return ParentVolume != null ? ParentVolume.Pivot : Vector3.zero; } }

		public Chunk[,,] GetChunks
		{
			get
			{
				int cx = ParentVolume != null ? ParentVolume.XChunkSize : 16;
				int cy = ParentVolume != null ? ParentVolume.YChunkSize : 16;
				int cz = ParentVolume != null ? ParentVolume.ZChunkSize : 16;
				int nx = Math.Max(1, (XSize + cx - 1) / cx);
				int ny = Math.Max(1, (YSize + cy - 1) / cy);
				int nz = Math.Max(1, (ZSize + cz - 1) / cz);
				if (_chunks == null || _chunksOwner != this || _chunks.GetLength(0) != nx || _chunks.GetLength(1) != ny || _chunks.GetLength(2) != nz
					|| _chunks[0, 0, 0] == null || _chunks[0, 0, 0].sizeX != cx || _chunks[0, 0, 0].sizeY != cy || _chunks[0, 0, 0].sizeZ != cz)
				{
					BuildChunks(nx, ny, nz, cx, cy, cz);
				}
				return _chunks;
			}
		}

		private void BuildChunks(int nx, int ny, int nz, int cx, int cy, int cz)
		{
			if (_chunkHolder != null && _chunksOwner == this)
			{
				Destroy(_chunkHolder);
			}
			_chunkHolder = new GameObject("Chunks");
			_chunkHolder.transform.SetParent(transform, false);
			_chunkHolder.transform.SetAsFirstSibling();
			_chunks = new Chunk[nx, ny, nz];
			_chunksOwner = this;
			Shader shader = Shader.Find("Standard");
			for (int x = 0; x < nx; x++)
			{
				for (int y = 0; y < ny; y++)
				{
					for (int z = 0; z < nz; z++)
					{
						GameObject go = new GameObject("Chunk (" + x + "," + y + "," + z + ")");
						go.transform.SetParent(_chunkHolder.transform, false);
						go.transform.localPosition = new Vector3(x * cx, y * cy, z * cz) * VoxelSize - Pivot;
						go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
						go.AddComponent<MeshRenderer>().sharedMaterial = new Material(shader);
						Chunk chunk = go.AddComponent<Chunk>();
						chunk.frame = this;
						chunk.originX = x * cx;
						chunk.originY = y * cy;
						chunk.originZ = z * cz;
						chunk.sizeX = cx;
						chunk.sizeY = cy;
						chunk.sizeZ = cz;
						_chunks[x, y, z] = chunk;
					}
				}
			}
		}

		private bool InRange(int x, int y, int z)
		{
			return x >= 0 && y >= 0 && z >= 0 && x < XSize && y < YSize && z < ZSize;
		}

		internal int Index(int x, int y, int z)
		{
			return x + XSize * (y + YSize * z);
		}

		private void EnsureVoxels()
		{
			if (Voxels == null || Voxels.Length != XSize * YSize * ZSize)
			{
				Voxels = new Voxel[XSize * YSize * ZSize];
			}
		}

		public void GenerateNewFrame()
		{
			Voxels = new Voxel[XSize * YSize * ZSize];
			EditingVoxels = null;
		}

		public void ClearData()
		{
			EnsureVoxels();
			Array.Clear(Voxels, 0, Voxels.Length);
			EditingVoxels = null;
		}

		public Voxel? GetVoxelAtArrayPosition(PicaVoxelPoint pos, bool fromEditing = false)
		{
			return GetVoxelAtArrayPosition(pos.X, pos.Y, pos.Z, fromEditing);
		}

		public Voxel? GetVoxelAtArrayPosition(int x, int y, int z, bool fromEditing = false)
		{
			if (!InRange(x, y, z))
			{
				return null;
			}
			EnsureVoxels();
			Voxel[] source = fromEditing && EditingVoxels != null ? EditingVoxels : Voxels;
			return source[Index(x, y, z)];
		}

		/// <summary>
		/// updateImmediately is ignored here, while in PicaVoxel it has the changed chunk's mesh
		/// rebuilt at once.
		/// </summary>
		public void SetVoxelAtArrayPosition(PicaVoxelPoint pos, Voxel voxel, bool updateImmediately = false)
		{
			SetVoxelAtArrayPosition(pos.X, pos.Y, pos.Z, voxel);
		}

		public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel voxel)
		{
			if (!InRange(x, y, z))
			{
				return;
			}
			EnsureVoxels();
			(EditingVoxels ?? Voxels)[Index(x, y, z)] = voxel;
		}

		// True when the position is inside the frame and holds an active voxel.
		public bool IsVoxelAtArrayPosition(PicaVoxelPoint pos)
		{
			Voxel? v = GetVoxelAtArrayPosition(pos);
			return v.HasValue && v.Value.Active;
		}

		public Vector3 GetVoxelWorldPosition(PicaVoxelPoint pos)
		{
			return GetVoxelWorldPosition(pos.X, pos.Y, pos.Z);
		}

		// World position of the centre of the voxel.
		public Vector3 GetVoxelWorldPosition(int x, int y, int z)
		{
			float size = VoxelSize;
			return transform.TransformPoint(new Vector3((x + 0.5f) * size, (y + 0.5f) * size, (z + 0.5f) * size) - Pivot);
		}

		// Array coordinates (floored, possibly outside the frame) of a world position.
		public Vector3 GetVoxelPosition(Vector3 worldPos)
		{
			Vector3 local = (transform.InverseTransformPoint(worldPos) + Pivot) / VoxelSize;
			return new Vector3(Mathf.Floor(local.x), Mathf.Floor(local.y), Mathf.Floor(local.z));
		}

		public PicaVoxelPoint GetVoxelArrayPosition(Vector3 worldPos)
		{
			return new PicaVoxelPoint(GetVoxelPosition(worldPos));
		}

		public Voxel? GetVoxelAtWorldPosition(Vector3 worldPos)
		{
			return GetVoxelAtArrayPosition(GetVoxelArrayPosition(worldPos));
		}

		public void SetVoxelAtWorldPosition(Vector3 worldPos, Voxel voxel)
		{
			SetVoxelAtArrayPosition(GetVoxelArrayPosition(worldPos), voxel);
		}

		// True when the neighbour one voxel away in the direction ("left", "right", "up", "down",
		// "forward", "backward") is active and the voxel in front of it along normal is free, i.e.
		// the neighbour shows a face on the same plane.
		public bool IsVoxelInDirectionOfWorldPosition(Vector3 worldPos, string direction, Vector3 normal)
		{
			Vector3 step;
			switch (direction)
			{
				case "right": step = Vector3.right; break;
				case "left": step = Vector3.left; break;
				case "up": step = Vector3.up; break;
				case "down": step = Vector3.down; break;
				case "forward": step = Vector3.forward; break;
				case "backward": step = Vector3.back; break;
				default: return false;
			}
			Vector3 neighbour = worldPos + step * VoxelSize;
			Voxel? v = GetVoxelAtWorldPosition(neighbour);
			if (!v.HasValue || !v.Value.Active)
			{
				return false;
			}
			Voxel? front = GetVoxelAtWorldPosition(neighbour + normal * VoxelSize);
			return !front.HasValue || !front.Value.Active;
		}

		public HashSet<PicaVoxelPoint> GetAllArrayPositions(PicaVoxelPoint offset)
		{
			HashSet<PicaVoxelPoint> result = new HashSet<PicaVoxelPoint>();
			EnsureVoxels();
			for (int z = 0; z < ZSize; z++)
			{
				for (int y = 0; y < YSize; y++)
				{
					for (int x = 0; x < XSize; x++)
					{
						if (Voxels[Index(x, y, z)].Active)
						{
							result.Add(new PicaVoxelPoint(x + offset.X, y + offset.Y, z + offset.Z));
						}
					}
				}
			}
			return result;
		}

		// Lowers min and raises max to the array coordinates of the active voxels.
		public void SetBoundsValues(ref Vector3 min, ref Vector3 max)
		{
			EnsureVoxels();
			for (int z = 0; z < ZSize; z++)
			{
				for (int y = 0; y < YSize; y++)
				{
					for (int x = 0; x < XSize; x++)
					{
						if (!Voxels[Index(x, y, z)].Active)
						{
							continue;
						}
						min = Vector3.Min(min, new Vector3(x, y, z));
						max = Vector3.Max(max, new Vector3(x, y, z));
					}
				}
			}
		}

		internal bool IsEmpty()
		{
			EnsureVoxels();
			foreach (Voxel v in Voxels)
			{
				if (v.Active)
				{
					return false;
				}
			}
			return true;
		}

		// There is no renderer: chunks only answer whether they are empty.
		public void SetChunkAtVoxelPositionDirty(int x, int y, int z, bool immediate)
		{
		}

		/// <summary>
		/// Does nothing here, while PicaVoxel regenerates the meshes of dirty chunks, so the new
		/// meshes BuildChunks gives each chunk stay empty.
		/// </summary>
		public void UpdateChunks(bool immediate)
		{
		}

		// Reads data written by Volume.SaveForSerialize into this frame; the palette stored with it
		// is kept for AdjustToCurrentPalette.
		public void Deserialize(byte[] data, bool updateChunks)
		{
			// updateChunks is ignored here, while in PicaVoxel it has the chunk meshes rebuilt
			// from the loaded voxels.
			if (data == null || data.Length == 0)
			{
				return;
			}
			Read(data, out int x, out int y, out int z, out _loadedColors, out _loadedMetallic, out _loadedSmoothness, out Voxel[] voxels);
			XSize = x;
			YSize = y;
			ZSize = z;
			Voxels = voxels;
			EditingVoxels = null;
		}

		// Moves the voxels' palette indices from the palette they were saved with to matching
		// entries of the shared palette, taking the least used entries for colours it lacks.
		public void AdjustToCurrentPalette()
		{
			if (_loadedColors == null || Voxels == null)
			{
				return;
			}
			int[] used = new int[256];
			foreach (Voxel v in Voxels)
			{
				used[v.data]++;
			}
			byte[] map = new byte[256];
			for (int i = 1; i < 256; i++)
			{
				if (used[i] == 0)
				{
					continue;
				}
				int match = -1;
				int leastUsed = 1;
				for (int p = 1; p < 255; p++)
				{
					if (Volume.PaletteColors[p].Equals(_loadedColors[i]) && Volume.PaletteMetallic[p] == _loadedMetallic[i] && Volume.PaletteSmoothness[p] == _loadedSmoothness[i])
					{
						match = p;
						break;
					}
					if (Volume.PaletteRefCount[p] < Volume.PaletteRefCount[leastUsed])
					{
						leastUsed = p;
					}
				}
				if (match == -1)
				{
					match = leastUsed;
					Volume.PaletteColors[match] = _loadedColors[i];
					Volume.PaletteMetallic[match] = _loadedMetallic[i];
					Volume.PaletteSmoothness[match] = _loadedSmoothness[i];
				}
				Volume.PaletteRefCount[match] += used[i];
				map[i] = (byte)match;
			}
			for (int i = 0; i < Voxels.Length; i++)
			{
				Voxels[i].data = map[Voxels[i].data];
			}
			_loadedColors = null;
		}

		// Byte format (deflated): int XSize, YSize, ZSize; 256 palette entries of r, g, b, a,
		// metallic, smoothness; then one byte per voxel in array order.
		internal static byte[] Write(int xSize, int ySize, int zSize, Voxel[] voxels)
		{
			MemoryStream output = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
			using (BinaryWriter writer = new BinaryWriter(deflate))
			{
				writer.Write(xSize);
				writer.Write(ySize);
				writer.Write(zSize);
				for (int i = 0; i < 256; i++)
				{
					Color32 c = Volume.PaletteColors[i];
					writer.Write(c.r);
					writer.Write(c.g);
					writer.Write(c.b);
					writer.Write(c.a);
					writer.Write(Volume.PaletteMetallic[i]);
					writer.Write(Volume.PaletteSmoothness[i]);
				}
				byte[] raw = new byte[xSize * ySize * zSize];
				for (int i = 0; i < raw.Length && voxels != null && i < voxels.Length; i++)
				{
					raw[i] = voxels[i].data;
				}
				writer.Write(raw);
			}
			return output.ToArray();
		}

		internal static void Read(byte[] data, out int xSize, out int ySize, out int zSize, out Color32[] colors, out byte[] metallic, out byte[] smoothness, out Voxel[] voxels)
		{
			using (BinaryReader reader = new BinaryReader(new DeflateStream(new MemoryStream(data), CompressionMode.Decompress)))
			{
				xSize = reader.ReadInt32();
				ySize = reader.ReadInt32();
				zSize = reader.ReadInt32();
				if (xSize <= 0 || ySize <= 0 || zSize <= 0 || (long)xSize * ySize * zSize > 64L * 1024 * 1024)
				{
					throw new InvalidDataException("Bad voxel volume size " + xSize + "x" + ySize + "x" + zSize);
				}
				colors = new Color32[256];
				metallic = new byte[256];
				smoothness = new byte[256];
				for (int i = 0; i < 256; i++)
				{
					byte[] entry = reader.ReadBytes(6);
					if (entry.Length < 6)
					{
						throw new EndOfStreamException();
					}
					colors[i] = new Color32(entry[0], entry[1], entry[2], entry[3]);
					metallic[i] = entry[4];
					smoothness[i] = entry[5];
				}
				voxels = new Voxel[xSize * ySize * zSize];
				byte[] raw = reader.ReadBytes(voxels.Length);
				if (raw.Length < voxels.Length)
				{
					throw new EndOfStreamException();
				}
				for (int i = 0; i < voxels.Length; i++)
				{
					voxels[i].data = raw[i];
				}
			}
		}
	}
}
