/*
 * Lays a grid of equal cells, in rows and columns, over the XY or XZ plane and converts between
 * cell coordinates and world positions. Every conversion starts from the transform position plus
 * anchorOffset. It places cell (0,0) according to the anchor and margins, then steps one cell
 * width right per column and one cell height down (negative Y or Z) per row. GetBounds derives the
 * grid's outer rectangle from the first and last cell centres, and GetCoordinatesOnWorldPosition
 * inverts the mapping against that rectangle. Each Update compares the public layout fields and
 * the camera aspect with a snapshot from the last change, and notifies registered observers when
 * any of them differ.
 */
using System;
using System.Collections.Generic;
using QuateVia.GraphoTools.serialization;
using UnityEngine;

/// <summary>
/// Class represents the screen grid with origo in screen top left.
/// Grid has rows and columns where every cell can be accessed with
/// getWorldPositionOnCoordinates.
/// 
/// </summary>
[System.Serializable]
public class MapScreenGrid : MonoBehaviour
{
    /// <summary>
    /// XY keeps Z at the pivot's value and runs rows down the Y axis; XZ keeps Y at the pivot's
    /// value and runs rows down the Z axis.
    /// </summary>
    public enum GridPlane
    {
        XY,
        XZ
    }


    /// <summary>
    /// Observers receive Notify(this) from NotifyObservers; Register skips an observer already in
    /// the list, so each one is notified at most once per change.
    /// </summary>
    private List<IObserver> m_observers = new List<IObserver>();
    /// <summary>
    /// The old_ fields hold the layout as it was at the last notification, and Update compares
    /// against them. Their defaults (zero rows, zero aspect) differ from any live setup, so the
    /// first Update with a camera whose aspect is above zero always notifies.
    /// </summary>
    private MapScreenGrid.GridPlane old_plane;
    private MarginValues old_margins = MarginValues.zero;
    private float old_cameraAspect;
    private int old_rows;
    private int old_columns;
    private AnchorPoint old_anchor;
    private Vector2 old_cellSize;
    private Vector3 old_anchorOffset;

    /// <summary>
    /// Found in the first Update and kept afterwards; its aspect ratio is one of the watched
    /// inputs.
    /// </summary>
    private Camera renderingCamera;

    public Vector3 anchorOffset = Vector3.zero;
    public GridPlane plane;
    public Vector2 cellSize = new Vector2(.2f, .2f);
    public int rows = 5;
    public int columns = 5;
    public AnchorPoint anchor;
    public MarginValues margins;

    /// <summary>
    /// Names which point of the grid sits at transform position plus anchorOffset; except for
    /// CENTER, the margins on the named sides push the cells inward from that point.
    /// </summary>
    public enum AnchorPoint
    {
        CENTER,
        LEFT,
        RIGHT,
        TOP_CENTER,
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_CENTER,
        BOTTOM_LEFT,
        BOTTOM_RIGHT
    }


    /// <summary>
    /// Represents one coordinate of the screen. Origin is in top left.
    /// Row as Y, Column as X.
    /// 
    /// </summary>
    [Serializable]
    public struct Coordinate : ICustomSerializable, IEquatable<Coordinate>
    {
        public int Row;
        public int Column;

        /// <summary>
        /// Only this exact value counts as invalid for IsValid; other negative coordinates such as
        /// (-1, 0) still pass.
        /// </summary>
        public static readonly Coordinate Invalid = new Coordinate(-1, -1);


        public Coordinate(int row, int column)
        {
            Row = row;
            Column = column;
        }


        public bool IsValid()
        {
            return !Equals(Invalid);
        }


        public static Coordinate operator +(Coordinate a, Coordinate b)
        {
            return new Coordinate(a.Row + b.Row, a.Column + b.Column);
        }


        public static Coordinate operator -(Coordinate a, Coordinate b)
        {
            return new Coordinate(a.Row - b.Row, a.Column - b.Column);
        }


        public static bool operator ==(Coordinate a, Coordinate b)
        {
            return a.Row == b.Row && a.Column == b.Column;
        }


        public static bool operator !=(Coordinate a, Coordinate b)
        {
            return !(a == b);
        }


        public bool Equals(Coordinate other)
        {
            return this == other;
        }


        public override bool Equals(object o)
        {
            return GetType() == o.GetType() && Equals((Coordinate) o);
        }


        /// <summary>
        /// Shifts Row into the upper bits and adds Column, e.g. (2, 3) gives 2 * 65536 + 3 =
        /// 131075.
        /// </summary>
        public override int GetHashCode()
        {
            return (Row << 16) + Column;
        }


        public override string ToString()
        {
            return string.Format("(r:{0}, c:{1})", Row, Column);
        }


        /// <summary>
        /// Writes Row, then Column, as 16-bit integers, so the result is always 4 bytes; only
        /// values within the short range come back unchanged after Deserialize.
        /// </summary>
        public byte[] Serialize()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.BinaryWriter(stream))
                {
                    writer.Write((short) Row);
                    writer.Write((short) Column);
                    writer.Flush();
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the two 16-bit values in the order Serialize wrote them and overwrites this
        /// struct's fields.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            using (var stream = new System.IO.MemoryStream(data, 0, data.Length))
            {
                using (var reader = new System.IO.BinaryReader(stream))
                {
                    Row = reader.ReadInt16();
                    Column = reader.ReadInt16();
                }
            }
        }

        public CustomSerializationType GetCustomSerializationType()
        {
            return CustomSerializationType.GRID_COORDINATE;
        }
    }


    /// <summary>
    /// Delegates to the struct's own Equals and GetHashCode, for collections that take an explicit
    /// comparer.
    /// </summary>
    public class CoordinateEqualityComparer : IEqualityComparer<Coordinate>
    {
        public bool Equals(Coordinate a, Coordinate b)
        {
            return a.Equals(b);
        }


        public int GetHashCode(Coordinate a)
        {
            return a.GetHashCode();
        }
    }


    public Bounds GetBoundsWithMargins()
    {
        return GetBounds(true);
    }

    public Bounds GetBoundsWithoutMargins()
    {
        return GetBounds(false);
    }

    /// <summary>
    /// Starts from the centres of cell (0,0) and of the last cell, moves each half a cell outward
    /// to the cell edges, then optionally adds the margins. With 5 columns of width 0.2 the centres
    /// lie 0.8 apart, so the edge-to-edge width is 1.0, plus the left and right margins when they
    /// are included. The bounds have zero thickness along the axis the plane does not use.
    /// </summary>
    private Bounds GetBounds(bool includeMargins = true)
    {
        Vector3 topLeftCenter = GetWorldPositionOnCoordinates(0, 0);
        Vector3 bottomRightCenter = GetWorldPositionOnCoordinates(rows - 1, columns - 1);

        if (plane == GridPlane.XY)
        {
            topLeftCenter += new Vector3(-cellSize.x, cellSize.y, 0) * .5f; // offset from center to edge
            bottomRightCenter += new Vector3(cellSize.x, -cellSize.y) * .5f;

            if (includeMargins)
            {
                topLeftCenter += new Vector3(-margins.left, margins.top, 0);
                bottomRightCenter += new Vector3(margins.right, -margins.bottom, 0);
            }
            
            

            return new Bounds(
                Vector3.Lerp(topLeftCenter, bottomRightCenter, .5f),
                new Vector3(bottomRightCenter.x - topLeftCenter.x, topLeftCenter.y - bottomRightCenter.y, 0));
        } else
        {
            topLeftCenter += new Vector3(-cellSize.x, 0.0f, cellSize.y) * .5f; // offset from center to edge
            bottomRightCenter += new Vector3(cellSize.x, 0.0f, -cellSize.y) * .5f;

            if (includeMargins)
            {
                topLeftCenter += new Vector3(-margins.left, 0, margins.top);
                bottomRightCenter += new Vector3(margins.right, 0, -margins.bottom);
            }

            return new Bounds(
                Vector3.Lerp(topLeftCenter, bottomRightCenter, .5f),
                new Vector3(bottomRightCenter.x - topLeftCenter.x, 0, topLeftCenter.z - bottomRightCenter.z));
        }
    }


    /// <summary>
    /// Adding the same observer twice has no effect.
    /// </summary>
    public void Register(IObserver observer)
    {
        if (m_observers != null)
        {
            if (!m_observers.Contains(observer))
            {
                m_observers.Add(observer);
            }
        }
    }


    public bool Unregister(IObserver observer)
    {
        if (m_observers == null)
        {
            return false;
        }

        return m_observers.Remove(observer);
    }


    /// <summary>
    /// Called from Update after a layout change; observers run in registration order and get this
    /// grid as the argument.
    /// </summary>
    public virtual void NotifyObservers()
    {
        for (int i = 0; i < m_observers.Count; i++)
        {
            m_observers[i].Notify(this);
        }
    }

    /// <summary>
    /// Returns the vector where col and row have been translated to world coordinates
    /// </summary>
    /// <param name="c">coordinates to be translated</param>
    /// <returns>world position</returns>
    public Vector3 GetWorldPositionOnCoordinates(Coordinate c)
    {
        return GetWorldPositionOnCoordinates(c.Row, c.Column);
    }

    /// <summary>
    /// Takes the cell width that fits gridWidth and the cell height that fits gridHeight
    /// separately, so the returned cells need not be square.
    /// </summary>
    public Vector2 CellSizeFor(float gridWidth, float gridHeight)
    {
        var sizeFromWidth = CellSizeForWidth(gridWidth);
        var sizeFromHeight = CellSizeForHeight(gridHeight);

        return new Vector2(sizeFromWidth.x, sizeFromHeight.y);
    }

    /// <summary>
    /// Subtracts the left and right margins and splits the rest evenly over the columns; height
    /// comes from checkAspect. For example, width 10, margins of 0.5 each and 5 columns give a cell
    /// width of 1.8, and at aspect 1 a height of 1.8.
    /// </summary>
    public Vector2 CellSizeForWidth(float gridWidth, float checkAspect = 1.0f)
    {
        var cellWidth = (gridWidth - margins.left - margins.right - 0) / columns;
        var cellHeight = cellWidth / checkAspect;

        return new Vector2(cellWidth, cellHeight);
    }

    /// <summary>
    /// Mirrors CellSizeForWidth along the rows: the top and bottom margins are removed, and the
    /// width is the height times checkAspect.
    /// </summary>
    public Vector2 CellSizeForHeight(float gridHeight, float checkAspect = 1.0f)
    {
        var cellHeight = (gridHeight - margins.top - margins.bottom - 0) / rows;
        var cellWidth = cellHeight * checkAspect;

        return new Vector2(cellWidth, cellHeight);
    }

    /// <summary>
    /// Gets the coordinates (row x column) of the object at the world position
    /// </summary>
    /// <param name="worldPosition">position world position</param>
    /// <returns>coordinates on the grid (row x column)</returns>
    public Coordinate GetCoordinatesOnWorldPosition(Vector3 worldPosition)
    {
        // Uses the bounds without margins, so a point lying in a margin maps to Invalid.
        Bounds bounds = GetBounds(false);

        if(plane == GridPlane.XY)
        {
            worldPosition.z = bounds.center.z;   // flatten position to check only X and Y
        }
        else if(plane == GridPlane.XZ)
        {
            worldPosition.y = bounds.center.y;   // flatten position to check only X and Z
        }


        // Bounds.Contains includes the max edges, so a point exactly on the right edge gives col
        // equal to columns; the Min below keeps it in the last column.
        if (bounds.Contains(worldPosition))
        {
            // localX and localY are measured from the grid's left and top edges, with rows growing
            // downward. For example, with min.x at -0.5 and a cell width of 0.2, x = 0.05 gives
            // localX 0.55 and column 2.
            float localY = 0;
            float localX = worldPosition.x - bounds.min.x;

            if(plane == GridPlane.XY)
            {
                localY = bounds.max.y - worldPosition.y;
            }
            else if(plane == GridPlane.XZ)
            {
                localY = bounds.max.z - worldPosition.z;
            }

            int row = (int)(localY / cellSize.y);
            int col = (int)(localX / cellSize.x);

            return new Coordinate(Mathf.Min(rows - 1, row), Mathf.Min(columns - 1, col));
        }
        else
        {
            return Coordinate.Invalid;
        }
    }

    /// <summary>
    /// Returns the vector on world coordinates where row and col are translated from grid points with known anchor point.
    /// anchorOffset is offset from anchors
    /// </summary>
    /// <param name="row">row of the cell</param>
    /// <param name="column">column of the cell</param>
    /// <returns>vector on world coordinates</returns>
    public Vector3 GetWorldPositionOnCoordinates(int row, int column)
    {

        // Vector2 is used to calculate x and y values in XY orientation
        // and x and z values in XZ orientation.
        // 

        // pivotPoint is the anchor point of the grid,
        // from this point all coordinates are calculated.
        Vector3 pivotPoint = transform.position + anchorOffset;

        // initOffset is the offset calculated from know anchor point that will be
        // added to the pivotPoint.
        // 
        Vector2 initOffset = Vector2.zero;
        // initMargin moves the grid inward by the margins on the anchored sides; CENTER leaves it
        // at zero, so margins don't move a centred grid.
        Vector2 initMargin = Vector2.zero;

        // Holds the distance between the first and last cell centres along each axis, (columns -
        // 1) and (rows - 1) cells; the anchors use half of it or all of it.
        Vector2 halfGridSize = new Vector2(
        cellSize.x * (columns - 1),
        cellSize.y * (rows - 1));

        // Each case places the centre of cell (0,0) relative to the pivot. For CENTER with 5x5
        // cells of 0.2, initOffset is (-0.4, 0.4), which puts cell (2, 2) exactly on the pivot.
        // For TOP_LEFT with left and top margins of 0.1, cell (0,0) lands at pivot + (0.2, -0.2)
        // and cell (1, 2) at pivot + (0.6, -0.4).
        switch (anchor)
        {
            case AnchorPoint.CENTER:
                initOffset = new Vector2(-halfGridSize.x * .5f, halfGridSize.y * .5f);
                break;
            case AnchorPoint.LEFT:
                initOffset = new Vector2(0, halfGridSize.y * .5f) + new Vector2(cellSize.x / 2f, 0);
                initMargin +=  new Vector2(margins.left, 0);
                break;
            case AnchorPoint.RIGHT:
                initOffset = new Vector2(-halfGridSize.x, halfGridSize.y * .5f) + new Vector2(-cellSize.x / 2, 0);
                initMargin += new Vector2(-margins.right, 0);
                break;
            case AnchorPoint.TOP_CENTER:
                initOffset = new Vector2(-halfGridSize.x * .5f, 0) + new Vector2(0, -cellSize.y / 2);
                initMargin += new Vector2(0, -margins.top);
                break;
            case AnchorPoint.TOP_LEFT:
                initOffset = new Vector2(cellSize.x * .5f, -cellSize.y * .5f);
                initMargin += new Vector2(margins.left, -margins.top);
                break;
            case AnchorPoint.TOP_RIGHT:
                initOffset = new Vector2(-halfGridSize.x, 0) - new Vector2(cellSize.x, cellSize.y) * 0.5f;
                initMargin += new Vector2(-margins.right, -margins.top);
                break;
            case AnchorPoint.BOTTOM_CENTER:
                initOffset = new Vector2(-halfGridSize.x * .5f, halfGridSize.y) + new Vector2(0, cellSize.y * .5f);
                initMargin += new Vector2(0, margins.bottom);
                break;
            case AnchorPoint.BOTTOM_LEFT:
                initOffset = new Vector2(0, halfGridSize.y) + new Vector2(cellSize.x, cellSize.y) * .5f;
                initMargin += new Vector2(margins.left, margins.bottom);
                break;
            case AnchorPoint.BOTTOM_RIGHT:
                initOffset = new Vector2(-halfGridSize.x, halfGridSize.y) + new Vector2(-cellSize.x * .5f, cellSize.y * .5f);
                initMargin += new Vector2(-margins.right, margins.bottom);
                break;
        }

        Vector3 result = pivotPoint;

        // The 2D offsets map straight onto X and Y; rows step toward negative Y, so row 0 is the
        // top.
        if (plane == GridPlane.XY)
        {
            result +=
                new Vector3(initMargin.x, initMargin.y, 0) +
                new Vector3(initOffset.x, initOffset.y, 0) +
                new Vector3(
                    (column * cellSize.x),
                    (row * -cellSize.y),
                    0);
        } else if(plane == GridPlane.XZ)
        {
            // In XZ the 2D Y offsets go onto Z, and rows advance toward negative Z.
            result +=
                new Vector3(initMargin.x, 0, initMargin.y) +
                new Vector3(initOffset.x, 0, initOffset.y) +
                new Vector3(
                    (column * cellSize.x),
                    0,
                    (row * -cellSize.y));
        }


        return result;
    }

    /// <summary>
    /// A class rather than a struct, so a copy has to be made explicitly; Update keeps its own copy
    /// so that edits made to this same instance are detected.
    /// </summary>
    [Serializable]
    public class MarginValues : IEquatable<MarginValues>
    {
        public static readonly MarginValues zero = new MarginValues(0, 0, 0, 0);
        public float top, bottom, right, left;

        /// <summary>
        /// Parameters go top, bottom, left, right, which differs from the order the fields are
        /// declared in.
        /// </summary>
        public MarginValues(float top, float bottom, float left, float right)
        {
            this.top = top;
            this.bottom = bottom;
            this.left = left;
            this.right = right;
        }

        /// <summary>
        /// A null source leaves all four margins at zero.
        /// </summary>
        public MarginValues(MarginValues other)
        {
            if(other != null)
            {
                this.top = other.top;
                this.bottom = other.bottom;
                this.left = other.left;
                this.right = other.right;
            }            
        }

        public bool Equals(MarginValues other)
        {
            if (other == null)
                return false;

            return top == other.top && 
                bottom == other.bottom && 
                left == other.left && 
                right == other.right;
        }

        public override bool Equals(object o)
        {
            return o != null && GetType() == o.GetType() && Equals((MarginValues) o);
        }

        /// <summary>
        /// XOR of the four hashes, so margins that are equal under Equals always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return top.GetHashCode() ^ bottom.GetHashCode() ^ left.GetHashCode() ^ right.GetHashCode();
        }
    }

    protected virtual void Update()
    {
        if (renderingCamera == null)
        {
            // Takes the first camera that RenderingCameras returns, only while none is cached.
            renderingCamera = gameObject.RenderingCameras(true)[0];
        }

        // Any change to a layout field or to the camera aspect, such as a screen rotation,
        // triggers a single notification for that frame.
        if (old_plane != plane ||
            old_anchor != anchor ||
            old_cellSize != cellSize ||
            !old_margins.Equals(margins) ||
            old_rows != rows ||
            old_columns != columns ||
            old_anchorOffset != anchorOffset ||
            Math.Abs(old_cameraAspect - renderingCamera.aspect) > Mathf.Epsilon )
        {
            old_plane = plane;
            old_anchor = anchor;
            old_cellSize = cellSize;
            // Stores a copy, because keeping the reference would make the margins comparison
            // always equal, and edits to the same margins object would go unnoticed.
            old_margins = new MarginValues(margins);
            old_rows = rows;
            old_columns = columns;
            old_anchorOffset = anchorOffset;
            old_cameraAspect = renderingCamera.aspect;

            NotifyObservers();
        }
    }
}
