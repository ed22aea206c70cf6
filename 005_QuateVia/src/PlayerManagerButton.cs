/*
 * Opens the player manager module only after the parental gate returns true; a false result leaves
 * the current module as it is.
 */
using QuateVia;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerManagerButton : MonoBehaviour
{
    public void StartPlayerManager()
    {
        ParentalGate.ShowParentalGate(delegate (bool result)
        {
            if(result)
            {
                Game.Instance.ActivateModule(SceneName.PlayerManager);
            }
        });
    }
}
