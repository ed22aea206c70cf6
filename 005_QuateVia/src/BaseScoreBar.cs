/*
 * Abstract base for in-game score bars built on a Unity Slider; subclasses implement the trial and
 * level callbacks. The CurrentValue setter drives the visual feedback: it toggles the glow, picks
 * a wrong or correct highlight from the direction of change, and fires the particle burst. Create
 * is the factory: it supports only the radial meter, reuses a ScoreBarRadial already in the scene
 * or instantiates the "ScoreBarRadial" resource under the given parent, and then always calls
 * Initialize.
 */
using System;
using QuateVia.ingame.scorebar;
using UnityEngine;
using QuateVia.adaptation;
using UnityEngine.UI;

public abstract class BaseScoreBar : MonoBehaviour, ScoreBarSystem
{
	private const string INSTANCE_NAME = "ScoreBar";

	protected ScoreMeterType scoreMeterType;
	protected bool ShowHighlights = true;

	[SerializeField]
	protected Slider correctSlider;

	[SerializeField]
	protected ScoreBarParticleBurst correctBurst;

	[SerializeField]
	protected GameObject glow;

	public abstract void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType);
	public abstract void EndTrial(QuateVia.ingame.TrialResult result, bool isMultipleChoiseTrial, QuateVia.ingame.TrialCorrectFeedback correctFeedback, QuateVia.ingame.TrialWrongFeedback wrongFeedback, int trialsLeft);
	public abstract void CorrectClick(QuateVia.ingame.TrialResult trialResultBefore, QuateVia.ingame.TrialResult trialResultAfter, bool isMultipleChoiseTrial);
	public abstract void WrongClick(QuateVia.ingame.TrialResult trialResultBefore, QuateVia.ingame.TrialResult trialResultAfter, bool isMultipleChoiseTrial);
	public abstract void UndeterminedTrial();
	public abstract void LevelFinished();

	public virtual bool scoreBarActsAsReplayButton
	{
		get
		{
			return false;
		}
	}

	public virtual bool IgnorePracticeTrials { get; set; }

    public int MaxValue
    {
        get
        {
            // The slider stores a float, so the cast truncates any fractional value.
            return (int)correctSlider.maxValue;
        }
        set
        {
            correctSlider.maxValue = value;
        }
    }

	public virtual int CurrentValue 
    {
        get
        {
            return (int)correctSlider.value;
        }
        set
        {
			// Setting the same value does nothing: no glow change and no highlight.
			if (value != CurrentValue)
			{
				if (glow != null)
				{
					// The glow follows the requested value, so a negative value turns it off, just
					// as 0 does.
					glow.SetActive(value > 0);
				}
				// The type is chosen before the slider moves. For example, going from 5 to 4 is
				// WRONG and its burst plays before the drop, while going from 4 to 5 is CORRECT
				// and its burst plays after the rise.
				Highlight.HighlightType type = correctSlider.value > value ? Highlight.HighlightType.WRONG : Highlight.HighlightType.CORRECT;
				if (ShowHighlights && type == Highlight.HighlightType.WRONG)
				{
					HighlightProgress(type);
				}
				// Negative values are stored as 0.
				correctSlider.value = Math.Max(0, value);
				if(ShowHighlights && type == Highlight.HighlightType.CORRECT)
				{
					HighlightProgress(type);
				}
            }
        }
    }

	internal virtual void HighlightProgress(Highlight.HighlightType type)
	{
		correctBurst.Burst(type);
	}

	public static ScoreBarSystem Create(ScoreMeterType meterType, int trialCount, ScoreMeterProgressType progressType, GameObject parent)
	{
		GameObject instance = null;
		ScoreBarSystem ingameScoreBar = null;

		if (meterType == ScoreMeterType.RADIAL)
		{
			ingameScoreBar = FindObjectOfType<QuateVia.ingame.scorebar.ScoreBarRadial>();

			if(ingameScoreBar != null)
			{
				// The reused instance is the scorebar component's parent object, which matches the
				// root of the instantiated prefab.
				instance = ((MonoBehaviour)ingameScoreBar).transform.parent.gameObject;
			}

			if (instance == null)
			{
				instance = Instantiate(Resources.Load("ScoreBarRadial")) as GameObject;
				ingameScoreBar = instance.GetComponentInChildrenRecursive<ScoreBarRadial>();
				instance.transform.SetParent(parent.transform, false);
			}
		}
		else
		{
			// Only RADIAL meters are supported; any other type throws.
			throw new NotImplementedException();
		}
		
		// Runs for both reused and new bars, so a reused bar is reinitialized with the new trial
		// count.
		ingameScoreBar.Initialize(meterType, trialCount, progressType);
		return ingameScoreBar;
	}

    public void PlayVictorySequence()
    {
    }
}
