/*
 * Draws with immediate-mode GL: thick straight lines as quads, cubic Bézier curves as chains of
 * such lines, and filled rectangles. The line functions set no material pass, so whatever pass the
 * caller has set applies; DrawRectangle sets pass 0 of the material it is given.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GraphicsTools
{
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
        var start = new Vector3(pointA.x, pointA.y, 0);
        var end = new Vector3(pointB.x, pointB.y, 0);
        var dt = (Vector2)(end- start);
        var magnitude = dt.magnitude;

        // Near-zero lengths are skipped, which also keeps the normal from dividing by zero.
        if (magnitude < 0.001) return;

		//Calculate the upwards translation vector
        var normal = new Vector3(-dt.y / magnitude, dt.x / magnitude, 0); //Calculate the normal to translate
        // using the width on both directions
        // top left
        var a = start + normal * (width / 2); 
        // bottom left
        var b = start + normal * (width / -2); 
        // top right
        var c = end + normal * (width / 2); 
        // bottom right
        var d = end + normal * (width / -2);

		// Array of vertices for whole rectangle
        GL.Begin(GL.QUADS);
        // Example: from (0,0) to (10,0) with width 2 the unit normal is (0,1), giving b(0,-1),
        // a(0,1), c(10,1), d(10,-1), which this order walks around the quad's edge.
        GL.Color(color);
        GL.TexCoord2(1, 0);
        GL.Vertex3(b.x, b.y, b.z);
        GL.TexCoord2(1, 1);
        GL.Vertex3(a.x, a.y, a.z);
        GL.TexCoord2(0, 1);
        GL.Vertex3(c.x, c.y, c.z);
        GL.TexCoord2(0, 0);
        GL.Vertex3(d.x, d.y, d.z);
        GL.End();
    }

    public static void DrawBezierLine(Vector2 start, Vector2 startTangent, 
    Vector2 end, Vector2 endTangent, 
    Color color, float width, bool antiAlias, int segments
    )
    {
        var a = CubeBezier(start, startTangent, end, endTangent, 0);
        // Samples segments+1 points at t = i/segments and joins neighbours; segments 4 gives t
        // 0.25, 0.5, 0.75 and 1 and four lines, and 0 or less draws nothing.
        for (var i = 1; i <= segments; i++)
        {
            var b = CubeBezier(start, startTangent, end, endTangent, i / (float)segments);
            DrawLine(a, b, color, width);
            a = b;
        }
    }
    private static Vector2 CubeBezier(Vector2 s, Vector2 st, Vector2 e, Vector2 et, float t)
    {
        float r = 1f - t;

        // Bernstein form, so the tangents act as control point positions: t 0 gives s, t 1 gives
        // e, and t 0.5 weights the four points 0.125, 0.375, 0.375 and 0.125.
        return (r * r * r * s) + (3f * r * r * t * st) + (3f * r * t * t * et) + (t * t * t * e);
    }

    public static void DrawRectangle(Rect position, Color color, Material material)
    {
        if (material == null)
        {
            Debug.LogError("You have forgot to set a material.");
            return;
        }

        material.SetPass(0);
        GL.Begin(GL.QUADS);

        GL.Color(color);
        GL.TexCoord2(1, 0);
        // Corners are in the rectangle's own coordinates at z 0, going from (x, y) to (x + width,
        // y + height).
        GL.Vertex3(position.x, position.y, 0);
        GL.TexCoord2(1, 1);
        GL.Vertex3(position.x + position.width, position.y, 0);
        GL.TexCoord2(0, 1);
        GL.Vertex3(position.x + position.width, position.y + position.height, 0);
        GL.TexCoord2(0, 0);
        GL.Vertex3(position.x, position.y + position.height, 0);

        GL.End();
    }
}
