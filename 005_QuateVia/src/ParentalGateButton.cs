/*
 * Invokes the inspector-wired gatePassed only after the parental gate reports true; a false result
 * does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class ParentalGateButton : MonoBehaviour
{
    public UnityEvent gatePassed;

    public void Clicked()
    {
        QuateVia.ui.menus.ParentalGate.ShowParentalGate(delegate (bool result)
        {
            if(result)
            {
                gatePassed.Invoke();
            }
        });
    }
}
