/*
 * Full-screen loading overlay. InitializeShowTimer fades it in from transparent after a delay.
 * ShowFully makes it opaque at once. FadeOut hides the spinner image and fades the overlay back to
 * zero. When the fader finishes, or when the game pauses, animDoneListener is called.
 * PreventShutting turns ShutDown into a no-op until AllowShutting runs, or until the next
 * InitializeShowTimer clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenLoadAnim : MonoBehaviour
{
    [SerializeField]
    private CanvasGroupFade fader;
    [SerializeField]
    Image image;

    public QuateVia.DefaultDelegate animDoneListener;

    void Awake()
    {
        // Both InitializeShowTimer and FadeOut start the fader with StartFadeout, so this
        // completion callback fires at the end of a fade-in as well as a fade-out.
        fader.onCompleteListener.AddListener(delegate
        {
            FadeFinished();
        });
    }

    private void FadeFinished()
    {
        if(null != animDoneListener)
        {
            animDoneListener();
        }
    }

    void OnEnable()
    {
        QuateVia.Game.Instance.PauseEvent += PauseListener;
    }

    void OnDisable()
    {
        // Once the game has exited, the handler is not removed, so a disable during shutdown never
        // touches Game.Instance.
        if(!QuateVia.Game.Exited)
        {
            QuateVia.Game.Instance.PauseEvent -= PauseListener;
        }
    }

    void PauseListener(bool value, QuateVia.PauseCause cause)
    {
        if(value)
        {
            // A pause counts as completion, so whoever waits on animDoneListener is released
            // without the fade finishing.
            FadeFinished();
        }
    }

    public void FadeOut()
    {
        if(image!=null)
        {
            image.gameObject.SetActive(false);
        }

        fader.targetAlpha = 0;
        fader.StartFadeout();
    }

    private bool shuttingPrevented;
    internal void InitializeShowTimer(float delaytime)
    {
        fader.StopFadeout();
        // Any listener left from an earlier use is dropped here, so callers must assign
        // animDoneListener after this call.
        animDoneListener = null;
        AllowShutting();
        gameObject.SetActive(true);
        if(image!=null)
        {
            image.gameObject.SetActive(true);
        }

        // Resetting to alpha 0 first keeps a partly faded earlier state from carrying over into
        // the new fade-in.
        fader.SetAlpha(0);
        fader.delay = delaytime;
        fader.fadeTime = 0.5f;
        fader.targetAlpha = 1;
        fader.StartFadeout();
    }

    internal void ShowFully()
    {
        fader.SetAlpha(1);
        gameObject.SetActive(true);
        if(image!=null)
        {
            image.gameObject.SetActive(true);
        }

        fader.StopFadeout();
    }

    internal void PreventShutting()
    {
        shuttingPrevented = true;
    }

    internal void ShutDown()
    {
        if(!shuttingPrevented)
        {
            fader.StopFadeout();
            gameObject.SetActive(false);
        }
    }

    internal void AllowShutting()
    {
        shuttingPrevented = false;
    }


    protected virtual void Update()
    {
        if (image != null)
        {
            // Turns -200 × unscaledDeltaTime degrees about Z, which is 200 degrees per second
            // clockwise; unscaled time keeps it spinning even when Time.timeScale is 0.
            image.transform.Rotate(new Vector3(0, 0, -Time.unscaledDeltaTime * 200));
        }
    }
}
