/*
 * Runs a mini-game that shows one text and offers the other items of the trial as answer choices.
 * Each test group starts with "group:". Within a group, the item marked MODEL becomes the
 * displayed text and the remaining items become choices. GenerateTrial fills the dialogue panel
 * and asks the shared trialItemFactory to build a button for each choice, then shows the panel.
 * HideTrialItemsAfterDelay later resets those buttons through the same factory and hides the panel
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.dialoguegame
{
  public class DialogueGame : BaseTrialGame
  {
    [Header("DialogueGame")]
    public GameObject dialogue;
    public TMP_Text dialogueText;

    #region TESTING / Feedback game settings

    public override GameLevel GetLevelForTesting()
    {
      // Each quoted line becomes one item of the current group; attributes after the quote set
      // item properties, and itemType="MODEL" is what GenerateTrial looks for to fill the text
      // panel.
      GameLevel level = new GameLevel("DialogueGame");
      level.settings.instructionSettings.instructionsText = "Lue teksti ja valitse sopiva otsikko.";

      level.contentRawData.Add("group:");
      level.contentRawData.Add("\"Kinkaju elää erilaisissa metsissä, kuten kuivissa trooppisissa metsissä, hakatuissa metsissä, Amazonasin sademetsissä, Atlantin rannikkometsissä, trooppisissa ikivihreissä metsissä ja Surinamen savannialueen metsissä. Elinympäristövaatimuksia ei ole täysin tutkittu.\n\nLaji syö useita kasvi- ja hedelmälajeja. Tärkein yksittäinen ravinnonlähde on viikuna, joka voi kattaa jopa puolet ruokavaliosta. Kinkajulla on pitkä kieli, minkä perusteella lajin arvellaan syövän myös pieniä hyönteisiä, kasvien mettä ja kukkia. Muurahaiset muodostavat kausittain tärkeän ravinnonlähteen.\" itemType=\"MODEL\"");
      level.contentRawData.Add("\"Keski- ja Etelä-Amerikan metsät\"");
      level.contentRawData.Add("\"Kinjaku syö kasveja ja hedelmiä\"");
      level.contentRawData.Add("\"Kinjakun elinympäristö ja ravinto\" target=\"true\"");

      level.contentRawData.Add("group:");
      level.contentRawData.Add("\"Mitäs tähän sanot?\" itemType=\"MODEL\"");
      level.contentRawData.Add("\"Vastaan väärin\"");
      level.contentRawData.Add("\"Vastaan oikein\" target=\"true\"");

      ApplyFeedbackTestSettings( level );

      return level;
    }

    #endregion

    #region Creating the trial

    // This activates the dialogue
    protected internal override List<TrialItem> GenerateTrial()
    {
      // Adding dialogue content
      foreach (TrialItem trialItem in activeTrial.Items)
      {
        // If a trial held several MODEL items, each would overwrite the text field and only the
        // last would stay visible.
        if (trialItem.itemType == ItemType.MODEL)
        {
          // RichText is used so markup in the item text is rendered by the TMP field.
          dialogueText.text = trialItem.RichText;
        }
        else
        {
          //Set the answers as choices
          trialItemFactory.CreateItem(trialItem);
        }
      }

      // Turning the dialogue on
      dialogue.SetActive(true);

      // return the other TrialItems
      return activeTrial.Items;
    }

    /// <summary>
    /// The total wait is the delay plus one second, so the default call keeps the answers on screen
    /// for 1.66 s. The answer buttons are reset before the panel is hidden.
    /// </summary>
    internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
    {
      //Wait and then close the dialogue and reset trial items

      yield return new WaitForSeconds(delay + 1f);
      trialItemFactory.ResetTrialItems();

      dialogue.SetActive(false);
    }
    #endregion
  }
}
