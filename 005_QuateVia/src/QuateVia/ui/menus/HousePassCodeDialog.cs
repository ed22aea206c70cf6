/*
 * Runs a picture-based PIN dialog in create or verify mode. The player drags or clicks item
 * pictures from a side bar into the room slots of a house. The side bar is filled with randomly
 * picked items, and the pass code is built by appending each slot's item index, or '0' for an
 * empty slot, to the builder from GetPassCodeBuilder; GetSlotAssignment reads slot digits back
 * from character 2 onward. State changes go through the CurrentState and AllowInputs setters,
 * which refresh highlights and interactability. Slot changes reach RoomChanged, which in verify
 * mode starts the correct-code routine when the built code equals PassCodeToVerify. A forgot-PIN
 * button appears after many placements, or after a delay once enough slots are filled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.ui.menus;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
// Non-base menu!
public class HousePassCodeDialog : PINBaseMenu
{
    /// <summary>
    /// Idle turns room highlights off, while DragObject and ClickObject turn them on as an item is
    /// being moved into a room.
    /// </summary>
    public enum HouseDialogState
    {
        Idle,
        DragObject,
        ClickObject
    }

    [Header("House pass code")]
    [SerializeField] private HouseItemCollection itemCollection;
    [SerializeField] private HouseRoomRegion[] roomRegions;
    /// <summary>
    /// This is the number of items generated in the side bar. It is also the upper bound for valid
    /// slot digits when a code is shown.
    /// </summary>
    [SerializeField] private int movableImagesCount = 6;
    /// <summary>
    /// This many slots may be filled at once. Once it is reached, the side bar stops being
    /// interactable.
    /// </summary>
    [SerializeField] private int maxObjectsInHouse = 3;
    [SerializeField] private float waitAfterCorrectCode = 1.0f;

    [Space]
    [SerializeField]
    private RectTransform sideBar;
    [SerializeField] private GameObject movableImageModel;
    /// <summary>
    /// This image follows the pointer while an item is dragged, and it is shown only while
    /// DraggedObject is set.
    /// </summary>
    [SerializeField] private GameObject draggedObjectImpostor;
    [SerializeField] private GameObject helpText;
    [SerializeField] private GameObject forgotPINButton;
    [SerializeField] private float forgotButtonTimeToAppear = 30f;

    [Space]
    [SerializeField]
    private GameObject removeObjectEffect;
    [SerializeField] private AudioClip removeObjectSound;
    
    [SerializeField] private GameObject codeCorrectEffect;

    internal Camera GUICam { get; private set; }

    private RectTransform rectTransform;
    private HouseDialogState currentState;
    private HouseDraggableObject draggedObject;
    private bool allowAddingObjects = false;
    private bool allowInputs = true;
    /// <summary>
    /// Counts the non-zero slots in the code being verified. It is set in OnShowMenu and used as
    /// the threshold for forgot-PIN help.
    /// </summary>
    private int verifyPassCodeNumSlotsUsed = 0;

    [SerializeField] private TMP_Text helpTextTMP;

    /// <summary>
    /// Holds live effect instances so OnHideMenu can destroy any still playing. DestroyAfter
    /// removes each one as it expires.
    /// </summary>
    private List<ParticleSystem> smokeEffects = new List<ParticleSystem>();


    /// <summary>
    /// Unscaled time of the last show; the forgot-PIN delay counts from here.
    /// </summary>
    private float menuShownAtTime;
    private bool showForgotPINHelp = false;
    private int objectsPlacedCounter = 0;
    
    public HouseDialogState CurrentState
    {
        get
        {
            return currentState;
        }
        set
        {
            // Every assignment, even to the same state, refreshes highlights and
            // AllowAddingObjects.
            currentState = value;
            UpdateCurrentState();
        }
    }

    public HouseDraggableObject DraggedObject
    {
        get
        {
            return draggedObject;
        }
        set
        {
            draggedObject = value;
            // A non-null value shows the moving image with the dragged item's sprite, and null
            // hides it.
            if (value != null)
            {
                draggedObjectImpostor.SetActive(true);
                draggedObjectImpostor.GetComponent<Image>().sprite = value.image.sprite;
            }
            else
            {
                draggedObjectImpostor.SetActive(false);
            }
        }
    }

    public Vector3 DraggedObjectImpostorPos
    {
        get
        {
            return draggedObjectImpostor.transform.position;
        }
    }

    public HouseDraggableObject ClickedObject { get; set; }

    public int DragPointerID { get; set; }    

    public bool AllowAddingObjects
    {
        get { return allowAddingObjects; }
        set
        {
            allowAddingObjects = value;

            // The side bar's CanvasGroup blocks picking more items while the house is full.
            sideBar.GetComponent<CanvasGroup>().interactable = value;
        }
    }

    public bool AllowInputs
    {
        get { return allowInputs; }
        set
        {
            allowInputs = value;

            // Gates the whole dialog through its own CanvasGroup.
            GetComponent<CanvasGroup>().interactable = value;
        }
    }

    void Start ()
    {
        rectTransform = GetComponent<RectTransform>();
        DraggedObject = null;
        CurrentState = HouseDialogState.Idle;

        GUICam = Game.GetGUICamera();

        forgotPINButton.SetActive(false);

        // RandomizeImages leaves the model inactive, so the side bar is generated only if the
        // model is still active when Start runs.
        if (movableImageModel.activeSelf)
        {
            RandomizeImages();
        }

        RoomChanged(false);

    }

    internal override void OnShowMenu()
    {
        menuShownAtTime = Time.unscaledTime;
        objectsPlacedCounter = 0;
        
        forgotPINButton.SetActive(false);
        
        // In verify mode, slots start empty and the slots used by the expected code are counted.
        // Slot digits 3, 0, 5, 0 give 2.
        if (dialogPurpose == DialogPurpose.VerifyPassCode)
        {
            var numText = QuateVia.game.SoundInstructor.CreateInstruction(QuateVia.game.InstructionSound.PlayerPassCode);
            if (numText != null)
            {
                SoundEngine.Instance.LoadAndPlay(numText);
            }
            
            foreach (var slot in roomRegions)
            {
                slot.ObjectInSlot = null;
            }

            helpText.SetActive(false);
            helpTextTMP.text =
                Language.Get("housePassCodeForgotHelp", "HousePassCode");

            verifyPassCodeNumSlotsUsed = 0;
            for (int slotIndex = 0; slotIndex < roomRegions.Length; slotIndex++)
            {
                if (GetSlotAssignment(PassCodeToVerify, slotIndex) > 0)
                    verifyPassCodeNumSlotsUsed++;
            }

            showForgotPINHelp = false;
        }
        else
        {
            // Show some initial pass code

            for (int slotIndex = 0; slotIndex < roomRegions.Length; slotIndex++)
            {
                var slotDigit = GetSlotAssignment(PassCodeToVerify, slotIndex);
                // Digits outside 0..movableImagesCount are logged and shown as an empty slot.
                if (slotDigit < 0 || slotDigit > movableImagesCount)
                {
                    Debug.LogError($"Pass code {PassCodeToVerify} contains invalid num: {slotDigit}");
                    slotDigit = 0;
                }
                
                var slot = roomRegions[slotIndex];
                if (slotDigit <= 0)
                {
                    slot.ObjectInSlot = null;
                }
                else
                {
                    // Digit n picks side bar child n. RandomizeImages keeps child 0, so digit 1
                    // maps to the first generated item.
                    slot.ObjectInSlot = sideBar.GetChild(slotDigit).GetComponent<HouseDraggableObject>();    
                }
                
                
            }
            
            helpText.SetActive(true);
        }

        AllowInputs = true;
        RoomChanged(false);
        CurrentState = HouseDialogState.Idle;
    }

    internal override void OnHideMenu()
    {
        foreach (var effect in smokeEffects)
        {
            Destroy(effect.gameObject);
        }
        smokeEffects.Clear();

        foreach (var region in roomRegions)
        {
            region.StopRoomSound();
        }
    }

    /// <summary>
    /// Take appropriate action if rooms were attached or removed from slots.
    /// </summary>
    public void RoomChanged(bool needToVerify)
    {
        int numAssignedSlots = CountAssignedRooms();

        // In create mode, done is always available, even with no slot filled, in which case
        // GetPassCode returns an empty string.
        if (dialogPurpose == DialogPurpose.SetPassCode)
        {
            // Allow saving at any time, but the pass-code might be invalid (no items attached to slots)
            doneButton.interactable = true;
            doneButton.gameObject.SetActive(true);
        }
        else
        {
            // The check runs only when the caller asks for it and at least one slot is filled, so
            // an empty house never matches. The comparison is exact, so an extra item in another
            // slot makes it fail.
            if (needToVerify && numAssignedSlots > 0 && GetPassCode(numAssignedSlots).Equals(PassCodeToVerify))
            {
                StartCoroutine(CodeCorrectRoutine());
            }

            doneButton.gameObject.SetActive(false);

            // Show the forgot pin help, if needed
            if (!showForgotPINHelp && !forgotPINButton.activeSelf && numAssignedSlots >= verifyPassCodeNumSlotsUsed && AllowInputs)
            {
                // Arms the forgot-PIN button once at least as many slots are filled as the code
                // uses. Update shows it after forgotButtonTimeToAppear seconds from the menu being
                // shown.
                showForgotPINHelp = true;
            }
        }
    }

    private IEnumerator CodeCorrectRoutine()
    {
        // Inputs go off before the effects and the delay, so no slot can change while the routine
        // runs.
        AllowInputs = false;

        showForgotPINHelp = false;
        forgotPINButton.SetActive(false);
        
        helpText.SetActive(false);

        for (int roomIndex = 0; roomIndex < roomRegions.Length; roomIndex++)
        {
            if (roomRegions[roomIndex].ObjectInSlot != null)
            {
                CodeCorrectEffect(roomRegions[roomIndex].slotImage.transform.position);
            }
        }

        // Wait for a while a call the apply
        yield return new WaitForSeconds(waitAfterCorrectCode);

        // WaitForSeconds uses scaled time, so a time scale of 0 holds back Apply.
        Apply();
    }

    public override void Apply()
    {
        BackToPreviousMenu();

        if (codeAppliedListener != null)
        {
            // The listener is cleared after one call, so a later Apply does not report the code
            // again.
            codeAppliedListener(GetPassCode(CountAssignedRooms()));
            codeAppliedListener = null;
        }
    }

    public bool IsRoomForMoreObjects()
    {
        // With maxObjectsInHouse at 3 and three slots filled this is false, and it is also false
        // while inputs are off.
        return AllowInputs && CountAssignedRooms() < maxObjectsInHouse;
    }

    public int CountAssignedRooms()
    {
        int assignedRooms = 0;

        foreach (HouseRoomRegion slot in roomRegions)
        {
            if (slot.ObjectInSlot != null)
            {
                assignedRooms++;
            }
        }
        return assignedRooms;
    }

    private string GetPassCode(int assignedRooms)
    {
        if (assignedRooms <= 0)
        {
            return string.Empty;
        }

        var sb = GetPassCodeBuilder();

        foreach (var slot in roomRegions)
        {
            if (slot.ObjectInSlot != null)
            {
                // Each filled slot adds its item's Index as text, and each empty slot adds '0'.
                sb.Append(slot.ObjectInSlot.Index);
            }
            else
            {
                sb.Append('0');
            }
        }

        return sb.ToString();
    }

    public void UpdateDraggedImpostor(Vector2 screenPos, Vector2 dragOffset)
    {
        if (DraggedObject != null)
        {
            Vector2 localPoint;
            // The screen point is converted to a local point in the dialog rect through the GUI
            // camera. Subtracting dragOffset keeps the grab point under the pointer.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, GUICam, out localPoint);
            draggedObjectImpostor.transform.localPosition = localPoint - dragOffset;
        }
    }

    public void UpdateCurrentState()
    {
        switch (CurrentState)
        {
            case HouseDialogState.Idle:
                SetRoomHighlights(false);
                break;
            case HouseDialogState.DragObject:
                SetRoomHighlights(true);
                break;
            case HouseDialogState.ClickObject:
                SetRoomHighlights(true);
                break;
            default:
                SetRoomHighlights(false);
                break;
        }

        // Recomputed on every state change, so the side bar locks as soon as the house fills.
        AllowAddingObjects = IsRoomForMoreObjects();
    }

    private void SetRoomHighlights(bool on)
    {
        foreach (HouseRoomRegion region in roomRegions)
        {
            region.highlight.SetActive(on);
        }
    }

    public void ObjectPlaced()
    {
        // Counts every placement since the menu was shown, including items later moved or removed.
        objectsPlacedCounter++;

        // Now consider showing the forgot code button, if this is verification dialog
        
        if (dialogPurpose == DialogPurpose.VerifyPassCode && !forgotPINButton.activeSelf 
            && objectsPlacedCounter > verifyPassCodeNumSlotsUsed*2 && AllowInputs)
        {
            // In verify mode, the button shows right away after more than twice as many placements
            // as the code uses, so the 5th placement for a two-slot code.
            ShowForgetPINButton();
        }
    }

    public void ObjectRemoved(Vector2 pos, bool playSound = true)
    {
        // The effect spawns at the given point, keeping the template's z, and is destroyed after
        // 0.5 s of real time.
        var clone = Instantiate(removeObjectEffect);
        clone.transform.position = new Vector3(pos.x, pos.y, removeObjectEffect.transform.position.z);
        
        smokeEffects.Add(clone.GetComponent<ParticleSystem>());
        StartCoroutine(DestroyAfter(clone, 0.5f));

        if (playSound)
        {
            SoundEngine.Instance.Play(removeObjectSound);
        }

        // Removing an item can also complete a match, so the code is checked again.
        RoomChanged(true);
    }

    private void CodeCorrectEffect(Vector2 pos)
    {
        var clone = Instantiate(codeCorrectEffect);
        clone.transform.position = new Vector3(pos.x, pos.y, codeCorrectEffect.transform.position.z);
       
        smokeEffects.Add(clone.GetComponent<ParticleSystem>());
        StartCoroutine(DestroyAfter(clone, 1));
    }

    private IEnumerator DestroyAfter(GameObject effect, float delay)
    {
        // Real time is used so effects expire even at a time scale of 0.
        yield return new WaitForSecondsRealtime(delay);
        smokeEffects.Remove(effect.GetComponent<ParticleSystem>());
        Destroy(effect);
    }

    private void Update()
    {
        // In debug builds only, Ctrl+T closes the dialog and reports the expected code as if it
        // had been entered.
        if (Debug.isDebugBuild && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
        {
            if (Input.GetKeyDown(KeyCode.T))
            {
                BackToPreviousMenu();
                codeAppliedListener(PassCodeToVerify);
            }
        }

        if (showForgotPINHelp && Time.unscaledTime - menuShownAtTime > forgotButtonTimeToAppear)
        {
            ShowForgetPINButton();
        }
    }

    private void ShowForgetPINButton()
    {
        Debug.Log("Showing the forgot button..");
        forgotPINButton.SetActive(true);
        showForgotPINHelp = false;
    }    

    protected override void RandomizeImages()
    {
        // Clear the content first
        for (int n = sideBar.childCount - 1; n > 0; n--)
        {
            // Destroys from the end down to index 1 and keeps child 0. DestroyImmediate makes the
            // new items count from index 1 in the same frame.
            DestroyImmediate(sideBar.GetChild(n).gameObject);
        }

        // Randomize the rest of the images
        System.Random random = GetRandom();
        // The collection must hold at least movableImagesCount items, since each pick removes one.
        var remainingItems = new List<HouseItem>(itemCollection.items);
        var possibleSelectedNames = new HashSet<string>();

        movableImageModel.SetActive(true);
        for (int i = 0; i < movableImagesCount; ++i)
        {
            int index = 0;
            HouseItem selected = remainingItems[0]; // default value

            const int maxTries = 100;
            // Makes up to 100 random tries for an item whose letter text is not taken yet. If all
            // of them fail, the last pick is kept even with a repeated letter.
            for (int tries = 0; tries < maxTries; tries++)
            {
                index = random.Next(remainingItems.Count);
                selected = remainingItems[index];

                if (!possibleSelectedNames.Contains(selected.LetterText))
                {
                    break;
                }
            }
            
            possibleSelectedNames.Add(selected.LetterText);

            remainingItems.RemoveAt(index);

            GameObject go = Instantiate(movableImageModel);

            HouseDraggableObject draggable = go.GetComponent<HouseDraggableObject>();
            draggable.image.sprite = selected.sprite;
            draggable.House = this;
            draggable.SetLetterText(selected.LetterText, selected.letterColor);

            go.transform.SetParent(sideBar, false);

            // Each copy's button reports its own item, so a click selects that item.
            draggable.GetComponent<Button>().onClick.AddListener(() =>
            {
                ObjectClicked(draggable);
            });
        }

        movableImageModel.SetActive(false);
    }
    
    private void ObjectClicked(HouseDraggableObject clicked)
    {
        // Clicks are ignored while an item is being dragged.
        if (CurrentState == HouseDialogState.DragObject)
            return;

        if (ClickedObject != null)
        {
            ClickedObject.Highlighted = false;

            // Clicking the selected item again deselects it and returns to Idle.
            if (ClickedObject == clicked)
            {
                ClickedObject = null;
                CurrentState = HouseDialogState.Idle;

                SoundEngine.Instance.PlayClickEffect();

                return;
            }
        }

        clicked.Highlighted = true;
        CurrentState = HouseDialogState.ClickObject;
        ClickedObject = clicked;

        SoundEngine.Instance.PlayClickEffect();
        return;
    }

    private int GetSlotAssignment(string passcode, int slot)
    {
        if (string.IsNullOrEmpty(passcode))
        {
            return 0;
        }

        // A code shorter than 8 characters reads as all slots empty.
        if (passcode.Length < 8)
        {
            return 0;
        }

        // Reads the character at 2 + slot as a digit, so '3' gives 3.
        return passcode[2 + slot] - '0';
    }
}
}
