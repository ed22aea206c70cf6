/*
 * Opens the shop module on click, passing false to ActivateModule.
 */
using UnityEngine;

public class ShopScreenToggle : MonoBehaviour {
    public void OnClick() {
        QuateVia.Game.Instance.ActivateModule(SceneName.ShopScreen, false);
    }
}
