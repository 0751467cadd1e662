using PicaVoxel;
using UnityEngine;

/// <summary>
/// Voxel editor state kept between frames and tools: the paint colour and the brush, which is a
/// copy of a selected block of voxels (Brush, BrushSize voxels long in x, y and z, indexed
/// x + X * (y + Y * z)) taken from BrushSourceBounds, with the rotation, scale and drag applied to it.
/// </summary>
public static class VoxelPersistance
{
	public enum AnchorX
	{
		Left,
		Center,
		Right
	}

	public enum AnchorY
	{
		Bottom,
		Center,
		Top
	}

	public enum AnchorZ
	{
		Front,
		Center,
		Back
	}

	// Palette index painted with; 0 is the empty voxel.
	public static int SelectedColor = 1;

	public static Voxel[] Brush;
	public static PicaVoxelPoint BrushSize;
	public static PicaVoxelBox BrushSourceBounds;

	// A held brush is centred on the cell it is over and, as the volume's z runs downwards (its
	// floor is the last layer), rests on it; RaiseShape and ResetRaise aim at that point.
	public static AnchorX BrushAnchorX = AnchorX.Center;
	public static AnchorY BrushAnchorY = AnchorY.Center;
	public static AnchorZ BrushAnchorZ = AnchorZ.Back;

	public static Vector3 BrushRotation = Vector3.zero;
	public static Vector3 BrushRotationQuantised = Vector3.zero;
	public static Vector3 BrushRotationCentre = Vector3.zero;
	public static Vector3 BrushScale = Vector3.one;
	public static Vector3 BrushDragOffset = Vector3.zero;
}
