/*
 * Test player for the text-tapping exercises. On each pass it asks the active module for its next
 * useful tap and sends a synthetic click there, or it clicks something at random when the module
 * has none. It then waits up to half a second and repeats for as long as the test robot flag stays
 * on.
 */
using System.Collections;
using QuateVia.ingame.pictureidentification;
using QuateVia.ingame.sectionpicking;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.sectionpicking
{
public class TextClickingRobot : TestRobot
{
    protected override IEnumerator TryToFindTargetAnswer()
    {
        while (Ekapeli.EkapeliInstance.testRobotActive)
        {
            if (trialBehaviour != null)
            {
                GameObject clickable;
                Vector3 clickPos;
            
                // The module is cast to ITextClickingModule, so this robot is meant for modules
                // that implement it, such as SectionPicking.
                if (((ITextClickingModule) this.Module).GetRobotClickPosition(out clickable, out clickPos))
                {
                    ClickUIObjectAtPosition(clickable, (Vector2) clickPos);
                }
                else
                {
                    ClickRandomClickable();
                }
            }
            // The random delay of 0 to 0.5 seconds spaces out the taps.
            yield return new WaitForSeconds(Random.Range(0f, .5f));
        }
    }
    public static void ClickUIObjectAtPosition(GameObject clickable, Vector2 uiPosition)
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = uiPosition
        };
        // Sends the click straight to the given object with the chosen screen position, without a
        // raycast. The receiving handler then works out which word lies under that point.
        ExecuteEvents.Execute<IPointerClickHandler>(
            clickable,
            pointerData,
            ExecuteEvents.pointerClickHandler
        );
    }
}
}
