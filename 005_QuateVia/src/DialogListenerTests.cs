/*
 * Test hooks whose dialog callbacks reopen the same dialog: a message dialog is requested five
 * times in a row, and a confirm dialog repeats until the user answers false.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour for testing dialog listener behaviour through a button press or similar.
/// </summary>
public class DialogListenerTests : MonoBehaviour
{
    private int count;

    public void TestMessageDialog()
    {
        count = 0;
        MessageDialogListener();
    }

    private void MessageDialogListener()
    {
        // Dialogs numbered 1 to 5 are requested; the sixth callback finds count at 5 and stops.
        if (count > 4)
        {
            Debug.Log("Count: " + count + ", canceling");
            return;
        }
        MenuManager.Instance.ShowMessageDialog("DialogTest", "Test dialog " + ++count, MessageDialogListener);
    }

    public void TestConfirmDialog()
    {
        count = 0;
        ConfirmDialogListener(true);
    }

    private void ConfirmDialogListener(bool result)
    {
        if (result)
        {
            MenuManager.Instance.ShowConfirmDialog("DialogTest", "Continue showing this dialog? " + ++count, ConfirmDialogListener);
        }
    }
}
