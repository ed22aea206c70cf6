/*
 * Sets every non-null entry of toggleObjects active or inactive to match Ekapeli.CheatsEnabled on
 * each enable and whenever cheatsToggledListener fires. It stays subscribed from Start to
 * OnDestroy, so changes also arrive while disabled.
 */
using QuateVia;
using UnityEngine;

public class ToggleWithCheats : MonoBehaviour
{
    public GameObject[] toggleObjects;

    public void CheatsToggled(bool value)
    {
        if (toggleObjects != null)
        {
            foreach (var go in toggleObjects)
            {
                if (go != null)
                {
                    go.SetActive(value);
                }
            }
        }
    }

    private void OnEnable()
    {
        CheatsToggled(Ekapeli.CheatsEnabled);
    }

    private void Start()
    {
        Ekapeli.cheatsToggledListener += CheatsToggled;
    }

    private void OnDestroy()
    {
        Ekapeli.cheatsToggledListener -= CheatsToggled;

    }
}
