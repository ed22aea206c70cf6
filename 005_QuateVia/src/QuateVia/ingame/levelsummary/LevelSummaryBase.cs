/*
 * Base for level summary screens. Subclasses supply ShowSummaryRoutine. PlayGenericFeedback picks
 * a random spoken clip for mastered, passed or failed and queues it. feedbackSoundIsPlaying stays
 * true until the queue callback clears it, and a subclass can poll it before closing.
 */
using System.Collections;
using QuateVia.levels;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.levelsummary
{
  public abstract class LevelSummaryBase : MonoBehaviour
  {
    protected const string LEVEL_MASTERED_SOUND = "levelmastered";
    protected const string LEVEL_PASSED_SOUND = "levelpassed";
    protected const string LEVEL_FAILED_SOUND = "levelfailed";

    protected const string LEVEL_SUMMARY_SOUND_FOLDER = "sound/levelsummary";

    /// <summary>
    /// Set after a clip is queued and cleared by the completion callback given to
    /// LoadAndQueueSound.
    /// </summary>
    protected bool feedbackSoundIsPlaying;

    public abstract IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats);

    /// <summary>
    /// Passing a null level makes LevelSummaryAvatar use random test stars and feedback.
    /// </summary>
    protected void TestShowSummary(LevelResultStats resultStats)
    {
      StartCoroutine(ShowSummaryRoutine(null, resultStats));
    }

    protected virtual void PlayGenericFeedback(LevelResultStats resultStats, int stars, int maxStars, float delay = 0)
    {
      // Both the feedback phase and a skip call this method, and this check keeps them from
      // queuing the clip twice.
      if (feedbackSoundIsPlaying)
        return;

      BaseSoundEngine soundEngine = null;
      // The running trial game's sound engine is preferred. The global SoundEngine is used only
      // when there is no trial game.
      BaseTrialGame trialGame = GameModule.FindModule<BaseTrialGame>();
      if( trialGame != null )
      {
        soundEngine = trialGame.trialSoundEngine;
      }
      else
      {
        soundEngine = SoundEngine.Instance;
      }

      RandomSound sound = null;
      // Mastered needs a pass and full stars. A pass with 2 of 3 stars gives the passed clip, and
      // a fail always gives the failed clip.
      if (resultStats.levelPassed && stars >= maxStars)
      {
        sound = ResourceList.Instance.GetRandomSound(LEVEL_SUMMARY_SOUND_FOLDER, LEVEL_MASTERED_SOUND);
      }
      else if (resultStats.levelPassed)
      {
        sound = ResourceList.Instance.GetRandomSound(LEVEL_SUMMARY_SOUND_FOLDER, LEVEL_PASSED_SOUND);
      }
      else
      {
        sound = ResourceList.Instance.GetRandomSound(LEVEL_SUMMARY_SOUND_FOLDER, LEVEL_FAILED_SOUND);
      }

      // If no clip or engine is found, the flag stays false, so the summary is not held open
      // waiting for sound.
      if (sound != null && soundEngine != null)
      {
        soundEngine.LoadAndQueueSound(sound, delegate (QueuedSound s)
        {
          feedbackSoundIsPlaying = false;
        }, null, delay);
        feedbackSoundIsPlaying = true;
      }
    }
  }
}
