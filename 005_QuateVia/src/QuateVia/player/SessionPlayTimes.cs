/*
 * Tracks one session's total play time, level play time and bonus-activity time in milliseconds.
 * Each completed block of SessionLevelTimeSeconds of level play resets the bonus time and unlocks
 * bonus activities. Bonus time beyond limitExtraActivitySeconds locks them again and raises
 * extrasLockEvent.
 */
using QuateVia.game;
using QuateVia.GraphoTools;
using UnityEngine;

namespace QuateVia.player {
public class SessionPlayTimes {
    public long sessionLevelPlayTimeMS { get; private set; }
    public float sessionLevelPlayTimeSeconds {
        get {
            return TimeUnits.MSToSec(sessionLevelPlayTimeMS);
        }
    }
    public long sessionTotalPlayTimeMS { get; private set; }
    public float sessionTotalPlayTimeSeconds {
        get {
            return TimeUnits.MSToSec(sessionTotalPlayTimeMS);
        }
    }
    public long extraActivityTimeMS { get; private set; }
    public float extraActivityTimeSeconds {
        get {
            return TimeUnits.MSToSec(extraActivityTimeMS);
        }
    }
    private bool _extrasAvailable = false;

    /// <summary>
    /// Set from maxSessionTime in the constructor; nothing here counts it down.
    /// </summary>
    public float SessionTimeRemaining = 0;

    public bool extrasAvailable {
        get {
            // A limit of zero or less keeps extras available whatever the flag says.
            return GameSettings.researchSettings.limitExtraActivitySeconds <= 0 || _extrasAvailable;
        }
        set { 
            _extrasAvailable = value; 
        }
    }

    private event DefaultDelegate _extrasLockEvent;
    public event DefaultDelegate extrasLockEvent {
        add {
            _extrasLockEvent = DelegateHelper.RegisterEvent(_extrasLockEvent, value);
        }
        remove {
            _extrasLockEvent -= value;
        }
    }

    private int previousFinishedSessions = 0;

    public int timesFinished {
        get {
            // Completed level blocks, rounded down: with SessionLevelTimeSeconds 600 and 1500 s
            // played, this gives 2. An edition without blocks (-1, the default) completes none.
            return GameSettings.generalSettings.SessionLevelTimeSeconds > 0 ? (int)(sessionLevelPlayTimeSeconds / GameSettings.generalSettings.SessionLevelTimeSeconds) : 0;
        }
    }

    public float latestSessionPlayTimePercentage {
        get {
            // Share of the current block: 1500 s with 600 s blocks gives 300 / 600 = 0.5.
            return (sessionLevelPlayTimeSeconds % GameSettings.generalSettings.SessionLevelTimeSeconds / GameSettings.generalSettings.SessionLevelTimeSeconds).Clamp(0f, 1f);
        }
    }

    public SessionPlayTimes() {
        SessionTimeRemaining = GameSettings.generalSettings.maxSessionTime;
    }

    public void IncreaseSessionPlayTime(long timeMS) {
        sessionTotalPlayTimeMS += timeMS;
    }

    public void IncreaseSessionLevelPlayTime(long timeMS) {
        sessionLevelPlayTimeMS += timeMS;
        
        int timesFinished = this.timesFinished;
        // Only a newly completed block unlocks extras and resets bonus time, once per block.
        if(timesFinished > previousFinishedSessions) {
            previousFinishedSessions = timesFinished;
            extraActivityTimeMS = 0;
            extrasAvailable = true;
        }
    }

    public void IncreaseExtraActivityTime(long timeMS) {
        extraActivityTimeMS += timeMS;
        // Compared in seconds: with a 300 s limit, 300001 ms locks extras, and the bonus time is
        // set back to zero.
        if (GameSettings.researchSettings.limitExtraActivitySeconds > 0 && extraActivityTimeMS * 0.001f > GameSettings.researchSettings.limitExtraActivitySeconds) {
            RestrictExtraActivies();
            if(_extrasLockEvent != null) {
                _extrasLockEvent();
            }
        }
    }

    public void RestrictExtraActivies() {
        extraActivityTimeMS = 0;
        extrasAvailable = false;
    }
}
}
