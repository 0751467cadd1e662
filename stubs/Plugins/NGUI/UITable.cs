// Stand-in for NGUI: UITable (lays its children out in rows and columns sized by their widgets).
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Direction { Down, Up }
	public enum Sorting { None, Alphabetic }

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow = false;
	public OnReposition onReposition;

	public List<Transform> GetChildList()
	{
		Transform t = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
		}
		// Names are compared by ordinal code here, whereas NGUI's alphabetic sort uses
		// string.Compare, which is culture-sensitive.
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	void Start()
	{
		Reposition();
	}

	void LateUpdate()
	{
		if (repositionNow) Reposition();
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> children = GetChildList();
		int cols = columns > 0 ? columns : Mathf.Max(1, children.Count);
		int rows = (children.Count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[children.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Mathf.Max(1, rows)];
		for (int i = 0; i < children.Count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(children[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}
		for (int i = 0; i < children.Count; ++i)
		{
			int c = i % cols, r = i / cols;
			float xOff = padding.x, yOff = padding.y;
			for (int k = 0; k < c; ++k) xOff += colWidth[k] + padding.x * 2f;
			for (int k = 0; k < r; ++k) yOff += rowHeight[k] + padding.y * 2f;
			Bounds b = bounds[i];
			Transform t = children[i];
			float y = direction == Direction.Down ? -yOff - b.max.y : yOff - b.min.y;
			t.localPosition = new Vector3(xOff - b.min.x, y, t.localPosition.z);
		}
		if (onReposition != null) onReposition();
	}
}
