/*
 * Unity component holding the name and info texts, code input and details button for one pending
 * share.
 */
using QuateVia.game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player {
public class PendingShareUIEntry : MonoBehaviour {
    public TMP_Text shareName;
    public TMP_Text shareInfo;
    public TMP_InputField shareCode;
    
    [Space]
    public Button detailsButton;
}
}
