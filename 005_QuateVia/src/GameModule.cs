/*
 * Abstract base for the component that runs gameplay. It is expected on the object tagged
 * GameController, where FindModule looks it up. It supplies default avatar scaling hooks, a cheat
 * hook, a test-robot toggle, and a static helper that hides the GUI.
 */
using QuateVia;
using QuateVia.avatar;
using UnityEngine;

/// <summary>
/// GameModules directly handle the gameplay and hence need to implement this interface for all functionality.
/// </summary>
[DisallowMultipleComponent]
public abstract class GameModule : MonoBehaviour, IAvatarScaler
{
    public bool mustHaveCurrentPlayer = true;

    [Header("GameModule")]
    public GameObject exitButton;
    public GameObject forwardButton;

    public abstract bool ExitModule();
    public virtual bool CanAutoPause {get{ return true; }}

    public string GetModuleName()
    {
        // Uses the runtime type, so a subclass reports its own class name.
        return GetType().Name;
    }

    #region IAvatarScaler implementation

    /// <summary>
    /// Default accepts every scale change by returning true and leaves scaleMul untouched.
    /// </summary>
    public virtual bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
    {
        return true;
    }

    public virtual void OnAvatarScaleFinished()
    {
    }

    #endregion

    //We do this as canvas.enabled does not disable texture children
    public static void DisableGUIButtons()
    {
        Camera guiCamera = Game.GetGUICamera();
        if (guiCamera != null)
        {
            // Deactivating the whole GUI camera object hides everything it renders in one step.
            guiCamera.gameObject.SetActive(false);
        }
        // Backup plan for old prefabs
        else
        {
            // Without a GUI camera, every object tagged GraphoButton is deactivated one by one.
            foreach (GameObject button in GameObject.FindGameObjectsWithTag("GraphoButton"))
            {
                button.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Use this to enable subclass specific debug buttons.
    /// </summary>
    public virtual void ProcessModuleCheat()
    {

    }

    internal virtual void SetTestRobotActive(bool testRobotActive)
    {
        // Logs with rich-text color tags: green when enabling, red when disabling.
        Debug.Log(string.Format("Test Robot <color={0}>{1}</color>", testRobotActive ? "green" : "red", testRobotActive));

        // Toggles every active Robot in the scene, not only those under this module.
        foreach (Robot robot in FindObjectsOfType<Robot>())
        {
            robot.enabled = testRobotActive;
        }
    }

    public static GameModule FindModule()
    {
        return FindModule<GameModule>();
    }

    public static T FindModule<T>() where T: GameModule
    {
        GameObject controller = GameObject.FindGameObjectWithTag("GameController");
        if (controller != null)
        {
            // DisallowMultipleComponent allows at most one module per object, so this returns that
            // module if it is a T, else null; it also returns null when no GameController exists.
            return controller.GetComponent<T>();
        }

        return null;
    }
}
