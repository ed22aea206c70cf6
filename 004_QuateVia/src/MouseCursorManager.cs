/*
 * Loads four hand cursor textures and puts one on the mouse according to a static cursor type that
 * other code sets. Init must run first: it loads the textures, resets the applied type to NONE and
 * attaches this component to Game.PersistentObject. LateUpdate then compares the requested and
 * applied types each frame and calls Cursor.SetCursor only when they differ.
 */
using UnityEngine;
using QuateVia;

/// <summary>
/// Sets the appropriate mouse cursor depending on current state.
/// </summary>
[DisallowMultipleComponent]
public class MouseCursorManager : MonoBehaviour
{
    public enum CursorType
    {
        NONE,
        DEFAULT,
        HIGHLIGHT,
        DEFAULT_CLICK,
        HIGHLIGHT_CLICK
    }

    public static CursorType cursorType { get; set; }

    private static Texture2D defaultCursor, highlightCursor, defaultClickCursor, highlightClickCursor;
    private static CursorType currentCursor;

    public static void Init()
    {
        currentCursor = CursorType.NONE;

        defaultCursor = Resources.Load<Texture2D>("cursors/cursor_hand");
        highlightCursor = Resources.Load<Texture2D>("cursors/cursor_hand_lit");
        defaultClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click");
        highlightClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click_lit");

        cursorType = CursorType.DEFAULT;

        Game.PersistentObject.AddComponent<MouseCursorManager>();
    }

    void LateUpdate()
    {
        // Skipping when nothing changed keeps SetCursor off the per-frame path; since Init leaves
        // currentCursor NONE and cursorType DEFAULT, the first LateUpdate always applies the
        // default hand.
        if (currentCursor == cursorType)
            return;

        currentCursor = cursorType;

        switch (currentCursor)
        {
            case CursorType.NONE:

                // A null texture restores the system cursor.
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

                break;

            case CursorType.HIGHLIGHT:

                // The hotspot is a pixel offset from the texture's top-left corner, and every hand
                // texture uses the same one.
                Cursor.SetCursor(highlightCursor, new Vector2(9, 1), CursorMode.Auto);

                break;

            case CursorType.DEFAULT_CLICK:

                Cursor.SetCursor(defaultClickCursor, new Vector2(9, 1), CursorMode.Auto);

                break;

            case CursorType.HIGHLIGHT_CLICK:

                Cursor.SetCursor(highlightClickCursor, new Vector2(9, 1), CursorMode.Auto);

                break;

            // DEFAULT and any other value fall through to the plain hand.
            default:

                Cursor.SetCursor(defaultCursor, new Vector2(9, 1), CursorMode.Auto);

                break;
        }

    }
}
