/*
 * Emits highlights from a pool of Highlight instances. Each call spawns one and emits it with the
 * pool's global offset added. The listener then recycles it once its particles finish.
 */
using UnityEngine;

/// <summary>
/// A pool of highlights. Used to emit highlights for user responses.
/// </summary>
public class HighlightPool : MonoBehaviour
{
    [SerializeField]
    private Highlight highlightPrefab;

    public Vector3 globalOffset = Vector3.zero;

    private void Awake()
    {
        // The pool is prepared with one instance.
        ObjectPool.CreatePool(highlightPrefab, 1);
    }

    public void Highlight(Transform followObject, Vector3 offset, Highlight.HighlightType type)
    {
        var listener = new System.Action<GameObject>((go) =>
        {
            ObjectPool.Recycle(go);
        });

        Highlight h = ObjectPool.Spawn(highlightPrefab);
        h.Emit(followObject, offset + globalOffset, type, listener.Invoke);
    }
}
