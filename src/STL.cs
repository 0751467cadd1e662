using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads and writes STL files. The editor's build plate is z = 0 with shapes standing towards -z, so
/// a file gets (x, y, -z): z up, as printers expect. That mirror also turns Unity's left-handed
/// winding into STL's counter-clockwise one, so each triangle's vertex order is reversed.
/// </summary>
public static class STL
{
	/// <summary>
	/// Writes the meshes of all filters, in world space, into one binary STL file.
	/// </summary>
	public static void ExportBinary(MeshFilter[] meshFilters, string path)
	{
		List<Vector3> corners = new List<Vector3>();

		foreach (MeshFilter filter in meshFilters)
		{
			if (filter == null || filter.sharedMesh == null)
			{
				continue;
			}

			Vector3[] vertices = filter.sharedMesh.vertices;
			int[] triangles = filter.sharedMesh.triangles;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				corners.Add(ToFile(filter.transform.TransformPoint(vertices[triangles[i]])));
				corners.Add(ToFile(filter.transform.TransformPoint(vertices[triangles[i + 2]])));
				corners.Add(ToFile(filter.transform.TransformPoint(vertices[triangles[i + 1]])));
			}
		}

		using (BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
		{
			byte[] header = new byte[80];
			byte[] title = Encoding.ASCII.GetBytes("binary STL " + Path.GetFileNameWithoutExtension(path));
			Array.Copy(title, header, Math.Min(title.Length, header.Length));
			writer.Write(header);
			writer.Write((uint)(corners.Count / 3));

			for (int i = 0; i < corners.Count; i += 3)
			{
				Vector3 normal = Vector3.Cross(corners[i + 1] - corners[i], corners[i + 2] - corners[i]).normalized;
				WriteVector(writer, normal);
				WriteVector(writer, corners[i]);
				WriteVector(writer, corners[i + 1]);
				WriteVector(writer, corners[i + 2]);
				writer.Write((ushort)0);
			}
		}
	}

	/// <summary>
	/// Reads a binary or ASCII STL file into one mesh with three vertices per facet. An empty or
	/// unreadable file gives no meshes.
	/// </summary>
	public static Mesh[] ImportMeshesFromData(byte[] data)
	{
		List<Vector3> corners = IsBinary(data) ? ReadBinary(data) : ReadAscii(data);
		if (corners.Count < 3)
		{
			return new Mesh[0];
		}

		Vector3[] vertices = new Vector3[corners.Count - corners.Count % 3];
		int[] triangles = new int[vertices.Length];
		for (int i = 0; i < vertices.Length; i += 3)
		{
			vertices[i] = FromFile(corners[i]);
			vertices[i + 1] = FromFile(corners[i + 2]);
			vertices[i + 2] = FromFile(corners[i + 1]);
			triangles[i] = i;
			triangles[i + 1] = i + 1;
			triangles[i + 2] = i + 2;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = new Vector2[vertices.Length];
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return new Mesh[] { mesh };
	}

	private static Vector3 ToFile(Vector3 v)
	{
		return new Vector3(v.x, v.y, -v.z);
	}

	private static Vector3 FromFile(Vector3 v)
	{
		return new Vector3(v.x, v.y, -v.z);
	}

	private static void WriteVector(BinaryWriter writer, Vector3 v)
	{
		writer.Write(v.x);
		writer.Write(v.y);
		writer.Write(v.z);
	}

	// A binary file is 84 bytes of header and count, then 50 bytes per facet. ASCII files start with
	// "solid", but so do some binary ones, so the size decides.
	private static bool IsBinary(byte[] data)
	{
		if (data == null || data.Length < 84)
		{
			return false;
		}
		uint facets = BitConverter.ToUInt32(data, 80);
		return 84L + facets * 50L == data.Length;
	}

	private static List<Vector3> ReadBinary(byte[] data)
	{
		List<Vector3> corners = new List<Vector3>();
		uint facets = BitConverter.ToUInt32(data, 80);
		for (int f = 0; f < facets; f++)
		{
			int offset = 84 + f * 50 + 12;
			for (int c = 0; c < 3; c++, offset += 12)
			{
				corners.Add(new Vector3(BitConverter.ToSingle(data, offset), BitConverter.ToSingle(data, offset + 4), BitConverter.ToSingle(data, offset + 8)));
			}
		}
		return corners;
	}

	private static List<Vector3> ReadAscii(byte[] data)
	{
		List<Vector3> corners = new List<Vector3>();
		if (data == null)
		{
			return corners;
		}

		string[] lines = Encoding.ASCII.GetString(data).Split('\n');
		foreach (string line in lines)
		{
			string[] parts = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			float x, y, z;
			if (parts.Length == 4 && parts[0] == "vertex"
				&& float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
				&& float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
			{
				corners.Add(new Vector3(x, y, z));
			}
		}
		return corners;
	}
}
