/*
 * Word joining: a trial holds word pairs, two items for each content line (a word and its
 * synonym, from the synonym adaptation), one pair after the other. All words are laid out in a
 * line; the learner selects a word and then the word that belongs with it. Each pair is an answer
 * (its feedback and coins as in the other games): a right pair is joined and both words fade; a
 * wrong second word makes the trial wrong and clears the selection. The trial ends when every
 * pair has been joined. Level start and test level are the classic game's.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;

public class WordJoining : ClassicGame
{
    private readonly Dictionary<TrialItem, int> pairOf = new Dictionary<TrialItem, int>();
    private BaseTrialObject selected;
    private int pairsLeft;

    protected internal override List<TrialItem> GenerateTrial()
    {
        // Pairs are read from the item order before the factory shuffles the layout.
        pairOf.Clear();
        List<TrialItem> items = activeTrial.Items;
        for (int i = 0; i < items.Count; i++)
        {
            pairOf[items[i]] = i / 2;
        }
        pairsLeft = items.Count / 2;
        selected = null;
        (trialItemFactory as PositioningItemFactory).GenerateLineTrial(activeTrial, 0, WordClicked, false);
        return items;
    }

    private void WordClicked(MouseClickedEvent e)
    {
        BaseTrialObject clicked = e.sender.GetComponent<BaseTrialObject>();
        if (selected == null)
        {
            selected = clicked;
            HighlightPoint(clicked.gameObject, false, false);
            return;
        }
        if (clicked == selected)
        {
            return;
        }
        bool joined = pairOf[clicked.Item] == pairOf[selected.Item];
        UpdateTrialResult(joined);
        if (joined)
        {
            CorrectClicked(clicked.gameObject);
            itemBehaviour.DisableTrialItem(selected);
            itemBehaviour.DisableTrialItem(clicked);
            pairsLeft--;
        }
        else
        {
            WrongClicked(clicked.gameObject);
        }
        selected = null;
        if (pairsLeft <= 0)
        {
            trialBehaviour.EndTrial();
        }
    }
}
