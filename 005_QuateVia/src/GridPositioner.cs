/*
 * Keeps an object at a row and column cell of a MapScreenGrid. Update polls for changes to the
 * grid field or the indices, moves registration from the old grid to the new one and repositions
 * the object. The grid can call Notify to reposition every registered object. When a FaceCamera
 * with createPivot is present, its pivot moves instead of this transform.
 */
using UnityEngine;
using System;
using QuateVia;

/// <summary>
/// Moves an object to certain position defined by MapScreenGrid.
/// </summary>
/// This class provides managed interface to position an object on the screen
/// using row and column indexes. The target grid also provides single point of
/// access to manipulate all positioned objects.
public class GridPositioner : MonoBehaviour, IObserver
{
	private FaceCamera m_faceScript; 

	/// <summary>
	/// Grid which contains the object.
	/// </summary>
	public MapScreenGrid grid;

    public int row;
    public int column;

	private void OnDestroy()
	{
		if (!Game.Exited && grid != null) {
			grid.Unregister (this);
		}
	}

	private MapScreenGrid old_grid;

    /// <summary>
    /// Starting at -1 makes the first Update reposition the object, even at cell (0, 0).
    /// </summary>
    int old_row = -1;
    int old_column = -1;

    public void SetPosition(int row, int column)
    {
        this.row = row;
        this.column = column;
        // Moves the object at once instead of waiting for the next Update poll.
        UpdatePosition();
    }

	private void OnEnable()
	{
		m_faceScript = GetComponent<FaceCamera> (); 
	}

    public MapScreenGrid.Coordinate GetPosition()
    {
        return new MapScreenGrid.Coordinate(row, column);
    }

    public void SetPosition(GridPositioner other) {
        SetPosition(other.GetPosition());
    }

    public void SetPosition(MapScreenGrid.Coordinate coordinate) {
        SetPosition(coordinate.Row, coordinate.Column);
    }

    private void Update()
    {
        if (old_grid != grid)
        {
            if (old_grid != null)
                old_grid.Unregister(this);

            if (grid != null)
                grid.Register(this);

            old_grid = grid;

            UpdatePosition();
        }

        if (old_row != row || old_column != column)
        {
            old_row = row;
            old_column = column;

            UpdatePosition();
        }
    }

    public void UpdatePosition()
    {
		// A disabled positioner does not move, so Notify calls from the grid are ignored then.
		if (grid != null && enabled) {
			var pos = grid.GetWorldPositionOnCoordinates (row, column);

			if (m_faceScript != null && m_faceScript.createPivot) {
				m_faceScript.Pivot.position = pos;
			} else {
				transform.position = pos;
			}
		}
    }

    public void Notify(UnityEngine.Object sender)
    {
        UpdatePosition();
    }

}
