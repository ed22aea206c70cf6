/*
 * Extension methods that read or set grid coordinates on any GameObject or Component through its
 * GridPositioner. An object that is neither, or that lacks the component, reads as (-1, -1) and
 * ignores writes.
 */
using System;
using UnityEngine;

/// <summary>
/// Extensions for custom unity objects
/// </summary>
public static class CoordinateReader
{
    /// <summary>
    /// Get grid position coordinates.
    /// </summary>
    /// Object has to have GridPositioner component attached.
    /// <returns>GridPositioner.Coordinate object</returns>
    /// <param name="obj">Object</param>
    public static MapScreenGrid.Coordinate GetCoordinates(this UnityEngine.Object obj)
    {
        GridPositioner gp = null;

        if (obj is GameObject)
        {
            gp = (obj as GameObject).GetComponent<GridPositioner>();
        }
        else if (obj is Component) { 
            gp = (obj as Component).GetComponent<GridPositioner>();
        }

        if (gp != null)
        {
            return gp.GetPosition();
        }

        // Returned when no GridPositioner is found, including for objects that are neither a
        // GameObject nor a Component.
        return new MapScreenGrid.Coordinate(-1, -1);
    }

    public static void SetCoordinates(this UnityEngine.Object obj, int row, int column)
    {
        // Builds a Coordinate and delegates, so both overloads share one component lookup.
        SetCoordinates(obj, new MapScreenGrid.Coordinate(row, column));
    }

    /// <summary>
    /// Set grid position coordinates
    /// </summary>
    /// Object has to have GridPositioner component attached.
    /// <param name="obj">Object</param>
    /// <param name="coordinates">Coordinates.</param>
    public static void SetCoordinates(this UnityEngine.Object obj, MapScreenGrid.Coordinate coordinates)
    {
        GridPositioner gp = null;

        if (obj is GameObject)
        {
            gp = (obj as GameObject).GetComponent<GridPositioner>();
        }
        else if (obj is Component)
        {
            gp = (obj as Component).GetComponent<GridPositioner>();
        }

        if (gp != null)
        {
            // Goes through SetPosition, so the object moves immediately rather than on the next
            // Update.
            gp.SetPosition(coordinates);
        }
    }
}
