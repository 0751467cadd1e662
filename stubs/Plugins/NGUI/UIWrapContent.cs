// Stand-in for NGUI: UIWrapContent (a fixed set of rows recycled as a long list scrolls).
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex, bool changingGallery);

	public int itemSize = 100;
	public int columnCount = 1;
	public int minIndex = 0;
	public int maxIndex = 0;
	public Vector2 minContent = Vector2.zero;
	public OnInitializeItem onInitializeItem;

	int mFirstRow = 0;

	int Columns { get { return Mathf.Max(1, columnCount); } }

	int RowOf(Transform t) { return -Mathf.RoundToInt(t.localPosition.y / itemSize); }

	// Rows are laid out downwards; the child at sibling index i is in row i / columnCount and
	// gets realIndex -row (zero or negative going down).
	public void ResetChildPositions(bool changingGallery = false)
	{
		mFirstRow = 0;
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			int row = i / Columns;
			child.localPosition = new Vector3(child.localPosition.x, -row * itemSize, child.localPosition.z);
			if (onInitializeItem != null) onInitializeItem(child.gameObject, i, -row, changingGallery);
		}
	}

	// Host call for scrolling: moves the top row of children to below the last one, rows times,
	// initialising each moved child. Stops at maxIndex (a row count) when minIndex != maxIndex.
	// Returns the number of rows wrapped.
	public int ScrollRows(int rows)
	{
		Transform t = transform;
		int rowCount = (t.childCount + Columns - 1) / Columns;
		int done = 0;
		for (; done < rows && rowCount > 0; ++done)
		{
			int newRow = mFirstRow + rowCount;
			if (minIndex != maxIndex && (newRow < minIndex || newRow > maxIndex)) break;
			for (int i = 0; i < t.childCount; ++i)
			{
				Transform child = t.GetChild(i);
				if (RowOf(child) != mFirstRow) continue;
				child.localPosition = new Vector3(child.localPosition.x, -newRow * itemSize, child.localPosition.z);
				if (onInitializeItem != null) onInitializeItem(child.gameObject, i, -newRow, false);
			}
			++mFirstRow;
		}
		return done;
	}

	public int GetActiveChildCount()
	{
		int count = 0;
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i) if (t.GetChild(i).gameObject.activeSelf) ++count;
		return count;
	}
}
