/*
 * Button that opens the resolution menu; it deactivates itself on Awake when a BaseTrialGame is
 * present.
 */
using QuateVia.ingame;
using UnityEngine;

public class ResolutionButton : MonoBehaviour
{
    void Awake()
    {
        if(FindObjectOfType<BaseTrialGame>())
        {
            gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        MenuManager.Instance.SwitchMenu(MenuManager.RESOLUTION_MENU);
    }
}
