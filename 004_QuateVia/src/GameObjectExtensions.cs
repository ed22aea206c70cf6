/*
 * Extension methods on GameObject for scale, a logical coordinate system, world bounds, event and
 * clickability forwarding, per-object data, depth and layer, pulse control, hierarchy searches and
 * visibility checks. In logical coordinates x is divided by the camera aspect and y is flipped.
 * Logical positioning attaches GameObjectResolutionChangeListener so the stored x is re-applied
 * when the aspect changes. Writers add their helper component on first use, while readers return
 * null or false when it is absent.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.game;
using QuateVia.ingame;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameObjectExtensions{
    /// <summary>
    /// Global override: when true, IsVisibleToPlayer returns true before any other check.
    /// </summary>
    public static bool alwaysVisibleToPlayer = false;

    /// <summary>
    /// Shared buffer for the RectTransform corners in GetBounds, overwritten on every call.
    /// </summary>
    private static readonly Vector3[] tmpCorners = new Vector3[4];

    public static void SetScaleX(this GameObject gameObject, float scale) {
        Vector3 tempScale = gameObject.transform.localScale;
        tempScale.x = scale;
        gameObject.transform.localScale = tempScale;
    }

    public static void SetScaleY(this GameObject gameObject, float scale) {
        Vector3 tempScale = gameObject.transform.localScale;
        tempScale.y = scale;
        gameObject.transform.localScale = tempScale;
    }

    public static void SetScale(this GameObject gameObject, float scale) {
        Vector3 tempScale = gameObject.transform.localScale;
        tempScale.Set(scale, scale, scale);
        gameObject.transform.localScale = tempScale;
    }


    /// <summary>
    /// Inverse of SetLogicalPosition's x step: at aspect 1.6, a local x of 0.8 reads back as 0.5.
    /// </summary>
    public static float GetLogicalPositionX(this GameObject gameObject) {
        return gameObject.transform.localPosition.x / Camera.main.aspect;
    }
    /// <summary>
    /// Logical y grows downward, so it is the negated local y.
    /// </summary>
    public static float GetLogicalPositionY(this GameObject gameObject) {
        return -gameObject.transform.localPosition.y;
    }

    /// <summary>
    /// Stores x as an aspect-free value and writes local (x·aspect, -y, z), so x 0.5 and y 2 at
    /// aspect 1.6 become (0.8, -2, z). The listener keeps realX, so a later aspect change moves the
    /// object to realX times the new aspect.
    /// </summary>
    public static void SetLogicalPosition(this GameObject gameObject, float x, float y) {
        // Add the GameObjectResolutionChangeListenerObject if it's not present yet
        GameObjectResolutionChangeListener listener = gameObject.GetComponent<GameObjectResolutionChangeListener>();
        if (listener == null) {
            listener = gameObject.AddComponent<GameObjectResolutionChangeListener>();
        }
        listener.realX = x;

        // Offset view position using Camera.main.aspect as main.camera.orhopgraphicSize is relative to screen height
        x *= Camera.main.aspect;

        // Local z is kept, so a depth set by SetObjectLayer survives repositioning.
        gameObject.transform.localPosition = new Vector3(x, -y, gameObject.transform.localPosition.z);
    }

    /// <summary>
    /// Reads y back first, so only x changes; like every logical setter, this attaches the listener
    /// if it is missing.
    /// </summary>
    public static void SetLogicalPositionX(this GameObject gameObject, float x) {
        gameObject.SetLogicalPosition(x, gameObject.GetLogicalPositionY());
    }
    /// <summary>
    /// Reads x back through the current aspect, which also re-records realX from the current local
    /// x.
    /// </summary>
    public static void SetLogicalPositionY(this GameObject gameObject, float y) {
        gameObject.SetLogicalPosition(gameObject.GetLogicalPositionX(), y);
    }

    /// <summary>
    /// Depth-first walk that grows totalBounds by each renderer's min and max corners; a child that
    /// is inactive itself is skipped together with its whole subtree. Particle renderers are left
    /// out when ignoreParticles is set.
    /// </summary>
    private static void AddChildrenToBounds(Transform child, ref Bounds totalBounds, bool ignoreParticles = false) {
        for (int i = 0; i < child.childCount; i++) {
            Transform currChild = child.GetChild(i);
            // ignore objects that are disabled (inactive)
            if (!currChild.gameObject.activeSelf) {
                continue;
            }
            Renderer subRenderer = currChild.GetComponent<Renderer>();
            if (subRenderer) {
                if (!ignoreParticles || !(subRenderer is ParticleSystemRenderer)) {
                    totalBounds.Encapsulate(subRenderer.bounds.min);
                    totalBounds.Encapsulate(subRenderer.bounds.max);
                }
            }
            AddChildrenToBounds(currChild, ref totalBounds, ignoreParticles);
        }
    }

    /// <summary>
    /// Starts from a zero-size box at the object's position. That box is replaced by the object's
    /// own renderer bounds or, when it has no renderer, by the box around its UI Graphic's world
    /// corners; children can then only widen it. If nothing on the root contributes, the start box
    /// stays, so the object's position is always included. A root ParticleSystemRenderer under
    /// ignoreParticles keeps the start box and skips the UI path.
    /// </summary>
    public static Bounds GetBounds(this GameObject gameObject, bool recursive = true, bool ignoreParticles = false) {
        Bounds entireBounds = new Bounds(gameObject.transform.position, Vector3.zero);
        Renderer rend = gameObject.GetComponent<Renderer>();
        if (rend) {
            if (!ignoreParticles || !(rend is ParticleSystemRenderer)) {
                entireBounds = rend.bounds;
            }
        } else { // Check UI components
            Graphic graphic = gameObject.GetComponent<Graphic>();
            if (graphic != null) {
                graphic.rectTransform.GetWorldCorners(tmpCorners);
                // Taking min and max over all four corners still gives an enclosing box when the
                // rect is rotated.
                float minX = Mathf.Min(Mathf.Min(tmpCorners[0].x, tmpCorners[1].x), Mathf.Min(tmpCorners[2].x, tmpCorners[3].x));
                float minY = Mathf.Min(Mathf.Min(tmpCorners[0].y, tmpCorners[1].y), Mathf.Min(tmpCorners[2].y, tmpCorners[3].y));
                float maxX = Mathf.Max(Mathf.Max(tmpCorners[0].x, tmpCorners[1].x), Mathf.Max(tmpCorners[2].x, tmpCorners[3].x));
                float maxY = Mathf.Max(Mathf.Max(tmpCorners[0].y, tmpCorners[1].y), Mathf.Max(tmpCorners[2].y, tmpCorners[3].y));
                // The centre is min plus half the extent on each axis; z comes from the object and
                // the box has zero depth.
                entireBounds = new Bounds(new Vector3(minX + 0.5f * (maxX - minX), minY + 0.5f * (maxY - minY), gameObject.transform.position.z), new Vector3(maxX - minX, maxY - minY, 0));
            }
        }
        if (recursive) {
            AddChildrenToBounds(gameObject.transform, ref entireBounds, ignoreParticles);
        }
        return entireBounds;
    }

    /// <summary>
    /// Width in logical units, matching GetLogicalPositionX: world width divided by the aspect,
    /// using the default recursive bounds with particles included.
    /// </summary>
    public static float GetLogicalWidth(this GameObject gameObject) {
        float aspect = Camera.main.aspect;
        return gameObject.GetBounds().size.x / aspect;
    }
    /// <summary>
    /// No aspect division, since logical y differs from local y only in sign.
    /// </summary>
    public static float GetLogicalHeight(this GameObject gameObject) {
        return gameObject.GetBounds().size.y;
    }

    /// <summary>
    /// These four generic helpers hand the object to EventDispatcher's static methods.
    /// </summary>
    public static void RemoveEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent {
        EventDispatcher.RemoveEventListener(gameObject, listener);
    }

    public static void AddEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent {
        EventDispatcher.AddEventListener(gameObject, listener);
    }

    public static void RemoveEventListeners<T>(this GameObject gameObject) where T : BaseEvent {
        EventDispatcher.RemoveEventListeners<T>(gameObject);
    }

    public static bool ExistsEventListener<T>(this GameObject gameObject) where T : BaseEvent {
        return EventDispatcher.ExistsEventListener<T>(gameObject);
    }

    /// <summary>
    /// Unlike the generic overloads, this acts on the object's EventDispatcher component directly
    /// and does nothing when there is none.
    /// </summary>
    public static void RemoveEventListeners(this GameObject gameObject) {
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if( dispatcher != null ) {
            dispatcher.RemoveAll();
        }
    }
    /// <summary>
    /// An EventDispatcher takes precedence; a Selectable is used only when there is none, and with
    /// neither component the call does nothing.
    /// </summary>
    public static void SetClickable(this GameObject gameObject, bool value) {
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher != null) {
            dispatcher.SetClickable(value);
        } else {
            Selectable selectable = gameObject.GetComponent<Selectable>();
            if (selectable != null) {
                selectable.interactable = value;
            }
        }
    }
    /// <summary>
    /// Same precedence as SetClickable; with neither component the object counts as not clickable.
    /// Selectable.IsInteractable also honours parent CanvasGroups, so it can return false after
    /// SetClickable(true).
    /// </summary>
    public static bool IsClickable(this GameObject gameObject) {
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher != null) {
            return dispatcher.IsClickable();
        } else {
            Selectable selectable = gameObject.GetComponent<Selectable>();
            return selectable != null && selectable.IsInteractable();
        }
    }

    /// <summary>
    /// Reading never adds the component, so a missing store, a missing key and a stored null all
    /// return null.
    /// </summary>
    public static object GetInternalData(this GameObject gameObject, string name) {
        InternalDataScript internalDataScript = gameObject.GetComponent<InternalDataScript>();
        if (internalDataScript == null) {
            return null;
        } else {
            return internalDataScript.GetInternalData(name);
        }
    }

    /// <summary>
    /// The first write adds InternalDataScript.
    /// </summary>
    public static void SetInternalData(this GameObject gameObject, string name, object data) {
        InternalDataScript internalDataScript = gameObject.GetComponent<InternalDataScript>();
        if (internalDataScript == null) {
            internalDataScript = gameObject.AddComponent<InternalDataScript>();
        }
        internalDataScript.SetInternalData(name, data);
    }

    /// <summary>
    /// Only z changes: the enum value n maps to z = -0.05·n, so value 3 gives -0.15.
    /// </summary>
    public static void SetObjectLayer(this GameObject gameObject, ObjectLayer objectType) {
        Vector3 zTranslation = gameObject.transform.localPosition;
        zTranslation.z = GetZ(objectType);
        gameObject.transform.localPosition = zTranslation;
    }

    private static float GetZ(ObjectLayer objectType) {
        return -(float)objectType * 0.05f;
    }

    /// <summary>
    /// Inserts a new parent between target and its former parent. The wrapper takes over target's
    /// position, local scale and local rotation, and target's local transform is reset, so target
    /// keeps its world placement. The wrapper copies target's activeSelf and takes target's name
    /// unless one is given. Setting the parent appends the wrapper as the last sibling.
    /// </summary>
    public static GameObject Wrap(this GameObject target, string name = null) {
        GameObject wrapper = new GameObject(name == null ? target.name : name);
        wrapper.transform.parent = target.transform.parent;
        wrapper.transform.position = target.transform.position;
        wrapper.transform.localScale = target.transform.localScale;
        wrapper.transform.localRotation = target.transform.localRotation;

        target.transform.parent = wrapper.transform;
        target.transform.localPosition = Vector3.zero;
        target.transform.localScale = Vector3.one;
        target.transform.localRotation = Quaternion.identity;

        wrapper.SetActive(target.activeSelf);
        return wrapper;
    }

    /// <summary>
    /// Returns a fresh list; the tests are in the ref overload.
    /// </summary>
    public static List<Camera> RenderingCameras(this GameObject target, bool checkOnlyLayer = false) {
        List<Camera> cameras = new List<Camera>();
        target.RenderingCameras(ref cameras, checkOnlyLayer);
        return cameras;
    }

    /// <summary>
    /// A camera qualifies when its culling mask includes the object's layer and, unless
    /// checkOnlyLayer is set, CameraFrustumPlanes.IsInsideFrustum accepts the object's pivot
    /// position. Without checkOnlyLayer, an object with no Renderer adds nothing. Matches are
    /// appended to the list and never cleared. Camera.allCameras lists only enabled cameras.
    /// </summary>
    public static void RenderingCameras(this GameObject target, ref List<Camera> cameras, bool checkOnlyLayer = false) {
        if (!checkOnlyLayer && target.GetComponent<Renderer>() == null) {
            return;
        }
        Camera[] allCameras = Camera.allCameras;
        Vector3 position = target.transform.position;
        for (int i = 0; i < allCameras.Length; i++) {
            Camera currentCamera = allCameras[i];
            // Bit test on the culling mask: an object on layer 8 checks bit 1 << 8 = 256.
            if ((currentCamera.cullingMask & (1 << target.layer)) != 0) {
                if (checkOnlyLayer) {
                    cameras.Add(currentCamera);
                } else if (CameraFrustumPlanes.IsInsideFrustum(currentCamera, position)) {
                    cameras.Add(currentCamera);
                }
            }
        }
    }

    /// <summary>
    /// Sets the layer on the object and every descendant, active or not, the same as
    /// SetLayerRecursively.
    /// </summary>
    public static void ChangeLayerRecursively(this GameObject playerObject, int layer) {
        playerObject.layer = layer;
        for (int i = 0; i < playerObject.transform.childCount; i++) {
            GameObject child = playerObject.transform.GetChild(i).gameObject;
            child.ChangeLayerRecursively(layer);
        }
    }

    /// <summary>
    /// A legacy Animation that has a clip named pulse is stopped. Otherwise a PulseAnimation
    /// component is disabled, and its OnDisable restores the captured scale. A null object is
    /// ignored.
    /// </summary>
    public static void StopPulseAnimation(this GameObject gameObject) {
        if(gameObject == null) {
            return;
        }
        if (gameObject.GetComponent<Animation>() != null && gameObject.GetComponent<Animation>()["pulse"] != null) { // Check if animation clip exists
            gameObject.GetComponent<Animation>().Stop("pulse");
            // Animation will revert the scale because they are using the same default scale
        } else {
            PulseAnimation pulse = gameObject.GetComponent<PulseAnimation>();
            if (pulse != null) {
                pulse.enabled = false;
            }
        }
    }

    /// <summary>
    /// Makes the same choice as StopPulseAnimation; when neither applies, it adds a PulseAnimation,
    /// which pulses from the current scale.
    /// </summary>
    public static void StartPulseAnimation(this GameObject gameObject) {
        if (gameObject.GetComponent<Animation>() != null && gameObject.GetComponent<Animation>()["pulse"] != null) { // Check if animation clip exists
            gameObject.GetComponent<Animation>().Play("pulse");
        } else {
            PulseAnimation pulse = gameObject.GetComponent<PulseAnimation>();
            if (pulse == null) {
                gameObject.AddComponent<PulseAnimation>();
            } else {
                pulse.enabled = true;
            }
        }
    }

    /// <summary>
    /// Find game object with the name, create it if it's not present
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static GameObject FindOrCreateGameObject(string name) {
        // GameObject.Find returns only active objects, so an inactive object with this name leads
        // to a second one being created.
        GameObject gameObject = GameObject.Find(name);
        if (gameObject == null) {
            gameObject = new GameObject(name);
        }
        return gameObject;
    }

    /// <summary>
    /// Finds only type inside children
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T GetComponentOnlyInChildren<T>(this GameObject gameObject) where T : Component {
        // The object's own components are skipped. Each direct child is searched in order with
        // GetComponentInChildren, which checks that child first and only looks at active objects.
        Transform _transform = gameObject.transform;
        int childCount = _transform.childCount;
        for (int i = 0; i < childCount; i++) {
            T tempComponent = _transform.GetChild(i).GetComponentInChildren<T>();
            if (tempComponent) {
                return tempComponent;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds type in the object itself or recursively inside its children
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T GetComponentInChildrenRecursive<T>(this GameObject gameObject) where T : Component {
        // Depth-first search with the object before its children; unlike GetComponentInChildren,
        // GetComponent also reaches inactive objects.
        T tempComponent = gameObject.GetComponent<T>();
        if( tempComponent != null) {
            return tempComponent;
        }

        Transform _transform = gameObject.transform;
        int childCount = _transform.childCount;
        for (int i = 0; i < childCount; i++) {
            T result = GetComponentInChildrenRecursive<T>(_transform.GetChild(i).gameObject);
            // The bool conversion is Unity's object test, so a destroyed component counts as not
            // found.
            if ((bool)result) {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Appends every T on the object and its descendants in depth-first order, inactive ones
    /// included, one per object since GetComponent returns a single match. The list is never
    /// cleared.
    /// </summary>
    public static void GetComponentsInChildrenRecursive<T>(this GameObject gameObject, List<T> components) where T : Component {
        T tempComponent = gameObject.GetComponent<T>();
        if (tempComponent != null) {
            components.Add(tempComponent);
        }

        Transform _transform = gameObject.transform;
        int childCount = _transform.childCount;
        for (int i = 0; i < childCount; i++) {
            GetComponentsInChildrenRecursive(_transform.GetChild(i).gameObject, components);
        }
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer) {
        gameObject.layer = layer;
        Transform _transform = gameObject.transform;
        int childCount = _transform.childCount;
        for (int i = 0; i < childCount; i++) {
            SetLayerRecursively(_transform.GetChild(i).gameObject, layer);
        }
    }

    /// <summary>
    /// Instantiates the given prefab object. The object is instantiated in inactive state
    /// and then, if the listener is given, the delegate is called. The position, rotation
    /// and scale can now be set to the object inside the delegate by using <see cref="GameObjectExtensions.SetLogicalPosition"/>,
    /// localEulerAngles, localScale etc.
    /// 
    /// The instantiated object keeps the active state of the prefab after the delegate is called.
    /// </summary>
    public static GameObject InstantiateCustom(this GameObject prefab, DefaultGameObjectDelegate listener) {
        bool prefabActiveState = prefab.activeSelf;
        // With the prefab deactivated, the copy starts inactive, so its Awake and OnEnable wait
        // until the listener has set it up.
        prefab.SetActive(false);
        
        GameObject instantiated = UnityEngine.Object.Instantiate(prefab);

        if (instantiated == null) {
            throw new InvalidOperationException("Failed to instantiate Object " + prefab);
        }
        // Set up the instantiated object
        if (listener != null) {
            listener(instantiated);
        }
        // The prefab is restored before the copy is activated with the same state.
        prefab.SetActive(prefabActiveState);
        instantiated.SetActive(prefabActiveState);

        return instantiated;
    }

    public static bool IsVisibleToPlayer(this GameObject gameObject, bool checkAlpha = true) {
        // Force always visible
        if (alwaysVisibleToPlayer) {
            return true;
        }

        // Scale to zero, in most cases used to hide things
        if (gameObject.transform.lossyScale.sqrMagnitude <= 1e-11) {
            return false;
        }

        // Check if the collection of renderers in the game object are visible
        bool visible;
        // GetComponentsInChildren skips inactive objects; Renderer.isVisible is true when any
        // camera renders the renderer, including the Scene view camera in the editor.
        var renderers = gameObject.GetComponentsInChildren<Renderer>();
        visible = false;
        foreach (Renderer rend in renderers){
            if (rend.enabled && rend.isVisible) {
                visible = true;
            }
        }

        // If no renderers found, check all graphic UI elements
        if (!visible) {
            // Fallback: any enabled UI Graphic counts, with no camera or on-screen test.
            var graphics = gameObject.GetComponentsInChildren<Graphic>();
            foreach (Graphic graph in graphics) {
                if (graph.enabled) {
                    visible = true;
                    break;
                }
            }
            // None is visible, return now 
            if (!visible) {
                return false;
            }
        }

        // No need to check for alpha, return now
        if (!checkAlpha) {
            return true;
        }

        // At least one visible renderer
        foreach (var renderer in gameObject.GetComponentsInChildren<SpriteRenderer>()) {
            if (renderer.enabled && renderer.color.a > 0) {
                return true;
            }
        }
        foreach (var renderer in gameObject.GetComponentsInChildren<Graphic>()) {
            if (renderer.enabled && renderer.color.a > 0) {
                return true;
            }
        }
        foreach (var renderer in gameObject.GetComponentsInChildren<TextMeshPro>()) {
            if (renderer.enabled && renderer.color.a > 0) {
                return true;
            }
        }
        // TextMesh has no enabled flag, so only its colour alpha is checked.
        foreach (var renderer in gameObject.GetComponentsInChildren<TextMesh>()) {
            if (renderer.color.a > 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries an exact GameObject.Find first. Then it falls back to a case-insensitive substring
    /// match over the active scene's hierarchy, depth-first with parents before children, returning
    /// the first hit. The fallback also reaches inactive objects, which Find skips.
    /// </summary>
    public static GameObject FindApproximate(string name) {
        GameObject result = GameObject.Find(name);
        if (result != null) {
            return result;
        }

        Scene scene = SceneManager.GetActiveScene();
        foreach (GameObject go in scene.GetRootGameObjects()) {
            GameObject child = FindApproximate(go.transform, name);
            if (child != null) {
                return child;
            }
        }
        return null;
    }

    public static GameObject FindApproximate(Transform root, string name) {
        // Searching for "menu" matches both "MainMenu" and "MENU_bg".
        if (root.name.ToLowerInvariant().Contains(name.ToLowerInvariant())) {
            return root.gameObject;
        }
        for (int i = 0; i < root.childCount; ++i) {
            GameObject child = FindApproximate(root.GetChild(i), name);
            if (child != null) {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// Like GameObject.FindObjectsOfTypeAll but only in active scenes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="includeInactive"></param>
    /// <param name="results"></param>
    public static void FindObjectsOfTypeInActiveScene<T>(bool includeInactive, List<T> results) {
        // Searches only the scene SceneManager reports as active, root by root. results is
        // appended to and never cleared.
        Scene activeScene = SceneManager.GetActiveScene();
        GameObject[] sceneGameObjects = activeScene.GetRootGameObjects();
        List<T> components = new List<T>();
        for (int i = 0; i < sceneGameObjects.Length; i++) {
            sceneGameObjects[i].GetComponentsInChildren(includeInactive, components);
            results.AddRange(components);
        }
    }

    /// <summary>
    /// Walks the loaded scenes in SceneManager order and each scene's roots in order, returning the
    /// first T that GetComponentInChildren finds, root before descendants. Returns default(T) when
    /// nothing matches. includeInactive is passed through, so inactive objects are skipped unless
    /// it is true.
    /// </summary>
    public static T FindObjectOfType<T>(bool includeInactive) {
        int sceneCount = SceneManager.sceneCount;
        for (int i = 0; i < sceneCount; i++) {
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.isLoaded) {
                GameObject[] rootGameObjects = scene.GetRootGameObjects();
                int rootObjectsCount = rootGameObjects.Length;
                for (int j = 0; j < rootObjectsCount; j++) {
                    GameObject rootObject = rootGameObjects[j];
                    T typeInObject = rootObject.GetComponentInChildren<T>(includeInactive);
                    if (typeInObject != null) {
                        return typeInObject;
                    }
                }
            }
        }
        return default(T);
    }
}
