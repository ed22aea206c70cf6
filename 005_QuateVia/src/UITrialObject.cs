/*
 * UI trial item built from an Image, an optional background Image and a Selectable. Activate shows
 * it and makes it interactable; Deactivate makes it non-interactable and hides it through the base
 * unless keepGameObjectActive is set; Disable only removes interactability. Awake caches the
 * background colour and whether the text auto-sizes, so ResetTrialObject can restore both and
 * clear the image unless clearImageOnReset is off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITrialObject : BaseTrialObject
{
	
	[Header("UITrialObject")]
	public Image itemImage;
	public Image itemBackground;
	private Color bgColor;
    public Selectable selectable;
    private bool usingAutoSize;

    [SerializeField]
    private bool clearImageOnReset = true;

    [SerializeField]
    [Tooltip("If true, the trial object won't deactivate / hide.")]
    private bool keepGameObjectActive;

    protected virtual void Awake() {
		if (text == null) {
			// Unassigned text and selectable are taken from the children.
			text=GetComponentInChildren<TextMeshProUGUI>();
		}
		if (selectable == null) {
			selectable = GetComponentInChildren<Selectable>();
		}
		if (itemBackground != null) {
			bgColor = itemBackground.color;
		}
        if (text != null)
        {
            usingAutoSize = text.enableAutoSizing;
        }
	}

   public override bool TextEnabled
    {
        get { return text != null && text.gameObject.activeSelf; }
        set { if (text != null) { text.gameObject.SetActive(value); } }
    }

	protected override void Activate() {
		gameObject.SetActive(true);
		if (selectable != null) {
			selectable.interactable = true;
		}
	}

	protected override void Deactivate() {
		if (selectable != null) {
			selectable.interactable = false;
		}
        if (!keepGameObjectActive)
        {
            base.Deactivate();
        }
	}

	protected override void Disable() {
		if(selectable!=null){
			selectable.interactable=false;
		}
	}
	public override void ResetTrialObject() {
		base.ResetTrialObject();
		if (itemBackground != null) {
			itemBackground.color = bgColor;
		}
			
        if (clearImageOnReset && itemImage != null) {
			itemImage.sprite = null;
		}
		// Auto-sizing is turned back on only if it was on at Awake; it is never switched off here.
		if (text != null && usingAutoSize) {
			text.enableAutoSizing = true;
		}
	}

}
