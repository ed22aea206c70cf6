/*
 * Shows on three sliders how much of each content type the learner knows, refreshing after every
 * finished trial. Start looks up the running trial game, takes its adaptation as per-dimension
 * data, and subscribes to the post-trial event before drawing the first state. OnDestroy
 * unsubscribes only while the level has not ended.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that visualizes the adaptation state of the child.
/// Should be attached to a UI object with three child sliders,
/// one for each dimension.
/// </summary>
public class AdaptationStateCheat : MonoBehaviour
{
    [SerializeField]
    private Slider lettersSlider;
    [SerializeField]
    private Slider syllablesSlider;
    [SerializeField]
    private Slider wordsSlider;

    private IDimensionAdaptation adaptation;
    private BaseTrialGame module;
    
    void Start()
    {
        module = GameModule.FindModule<BaseTrialGame>();
        // The cast throws if the module's adaptation isn't an IDimensionAdaptation, so this
        // component works only with such adaptations.
        adaptation = (IDimensionAdaptation)module.adaptation;        
        module.trialBehaviour.trialEvents.PostTrialFinishedEvent += UpdateStates;
        UpdateStates();
    }

    void OnDestroy()
    {
        if (module != null && !module.levelEnded)
        {
            module.trialBehaviour.trialEvents.PostTrialFinishedEvent -= UpdateStates;
        }
    }

    void UpdateStates()
    {
        // Each slider shows the known percentage for its type and is hidden when that type is not
        // included. All three types must be keys in this dictionary, since its indexer throws for
        // a missing key.
        Dictionary<ContentType, bool> includedDimensions = adaptation.GetIncludedDimensions();
        
        lettersSlider.value = adaptation.GetPercentageKnown(ContentType.Letters);
        lettersSlider.gameObject.SetActive(includedDimensions[ContentType.Letters]);

        
        syllablesSlider.value = adaptation.GetPercentageKnown(ContentType.Syllables);
        syllablesSlider.gameObject.SetActive(includedDimensions[ContentType.Syllables]);

        
        wordsSlider.value = adaptation.GetPercentageKnown(ContentType.Words);
        wordsSlider.gameObject.SetActive(includedDimensions[ContentType.Words]);

    }
}
