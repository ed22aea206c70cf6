/*
 * Each time it is enabled, fires every listener of the apply button's click event.
 */
using QuateVia.avatar;
using QuateVia.avatar.items;
using UnityEngine;
using UnityEngine.UI;

public class PlayerAvatarCustomizationRobot : Robot
{
    [SerializeField] private Button applyButton;


    private void OnEnable()
    {
        applyButton.onClick.Invoke();
    }
}
