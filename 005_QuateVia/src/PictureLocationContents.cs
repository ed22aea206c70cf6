/*
 * Resizes a GridLayoutGroup so its active children fit as equal squares. Whenever the rect changes
 * size, it counts the active children, and Fit picks a column count and a cell size.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Grid layout for PictureLocationGame. Unity GridLayoutGroup cannot accomplish what we need
/// for PictureLocation since items are set in fixed sizes.
/// </summary>
[RequireComponent(typeof(GridLayoutGroup))]
public class PictureLocationContents : UIBehaviour {
	[SerializeField]
	private GridLayoutGroup grid;
	
	protected override void OnRectTransformDimensionsChange() {
		base.OnRectTransformDimensionsChange();
		int children = 0;
		for (int i = 0; i < grid.transform.childCount; i++) {
			if (grid.transform.GetChild(i).gameObject.activeInHierarchy) {
				children++;
			}
		}
		Fit(children);
	}
	
	internal void GuessGridCount(int count, out int rowsX, out int rowsY) {
		RectTransform rt = transform as RectTransform;
		// Rows are the rounded-up square root of height times count over width, and columns are
		// count over rows, rounded up. For a rect 400 wide and 300 tall with 6 items: sqrt(4.5) ≈
		// 2.12 gives 3 rows, and 6/3 gives 2 columns.
		rowsY = Mathf.CeilToInt(Mathf.Sqrt(rt.rect.height * count / rt.rect.width));
		rowsX = Mathf.CeilToInt(count / (float) rowsY);
	}

	internal void Fit(int elementCount) {
		RectTransform rt = transform as RectTransform;
		GuessGridCount(elementCount, out int cellColumns, out int cellRows);
		grid.constraintCount = cellColumns;
		grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		// Items fit in a grid with width that is equal in all cells.
		float width = Mathf.Min(rt.rect.height / cellRows, rt.rect.width / cellColumns);
		grid.cellSize = new Vector2(width, width);
	}
}
