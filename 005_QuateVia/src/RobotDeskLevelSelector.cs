/*
 * Automated test driver for the desk level selector. Once enabled, it loops without end,
 * simulating a click on the selector's level button every second. At most once every 30 seconds,
 * it also asks the selector for the next level. If none comes back, it resets a Watchdog component
 * on the same object, when one exists.
 */
using System.Collections;
using QuateVia;
using UnityEngine;

public class RobotDeskLevelSelector : Robot
{
    /// <summary>
    /// Seconds between checks of the level list.
    /// </summary>
    private const float WATCHDOG_TEST_INTERVAL = 30;

    private float lastWatchdogTest;

    private QuateVia.levelselector.DeskLevelSelector _module;
    public QuateVia.levelselector.DeskLevelSelector Module
    {
        get
        {
            // The lookup is cached once it succeeds; while it returns null, each access searches
            // again.
            if (_module == null)
            {
                _module = GameModule.FindModule<QuateVia.levelselector.DeskLevelSelector>();
            }
            return _module;
        }
    }

    private Watchdog _watchdog;

    private Coroutine _robotRoutine;

    private void Start()
    {
        lastWatchdogTest = Time.time;
    }

    private void OnEnable()
    {
        _robotRoutine = StartCoroutine(RunRobot());
    }

    private void OnDisable()
    {
        if (_robotRoutine != null)
        {
            StopCoroutine(_robotRoutine);
            _robotRoutine = null;
        }
    }

    private IEnumerator RunRobot()
    {
        while (true)
        {
            // Delay before testing anything
            yield return new WaitForSeconds(1);

            Module.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();

            var now = Time.time;
            if (now - lastWatchdogTest >= WATCHDOG_TEST_INTERVAL)
            {
                // NOTE: This is only triggered when the level list is reported empty, and haven't triggered for a while.
                if (Module.GetNextLevel() == null)
                {
                    if (_watchdog == null)
                    {
                        // The Watchdog component is looked up only once it is needed, and the
                        // lookup is retried while none is found.
                        _watchdog = gameObject.GetComponent<Watchdog>();
                    }
                    if (_watchdog != null)
                    {
                        _watchdog.Reset();
                    }
                }

                // The timer restarts whether or not a level was found, so the check runs at most
                // once per interval.
                lastWatchdogTest = now;
            }
        }
    }
}
