/*
 * Shows tutorial hint objects on a button until the player first clicks it, then records the
 * tutorial key in player progress and removes itself. On enable, it destroys itself if the key is
 * already recorded and locks if a prerequisite key is missing. It also takes its clickability
 * check from an EventDispatcher or a Selectable in its children. Each frame it recomputes whether
 * hints should show. On a change, it adds or removes the click listener, creates the hint prefabs
 * once as children and toggles them. While locked, it listens for progress changes to unlock.
 */
using System;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class TutorialButton : MonoBehaviour {
	private delegate bool ClickableDelegate();
	/// <summary>
	/// Chosen once and kept across re-enables.
	/// </summary>
	private ClickableDelegate isClickableMethod;

	[SerializeField]
	private TutorialKey key;

	[SerializeField] 
	private TutorialKey prereqKey;
	[SerializeField]
	private GameObject[] tutorialObjectPrefabs;
	private GameObject[] tutorialObjectInstances;
	private bool locked;

	private PlayerProgress progress;

	/// <summary>
	/// Starts false, so the first check only acts when the hints should appear.
	/// </summary>
	private bool tutorialObjectsActive;

	private void OnEnable() {
		if (PlayerHandler.CurrentPlayer == null) {
			return;
		}

		progress = PlayerHandler.CurrentPlayer.progress;

		if (progress == null) {
			return;
		}

		if (progress.ListContains(ProgressID.playerTutorial, key)) {
			// Destroys only this component, not the button.
			Destroy(this);
			return;
		}

		// Recomputed on every enable, so a prerequisite finished while disabled unlocks the hints.
		locked = false;

		// Lock if there is a prerequisite key that has not been done
		if (prereqKey != TutorialKey.NONE && !progress.ListContains(ProgressID.playerTutorial, prereqKey)) {
			locked = true;
		}

		if (isClickableMethod == null) {
			SetIsClickableMethod();
		}
		
		DetermineTutorialObjectsActive();
	}

	private void Start() {
		// Track progress changes
		if (prereqKey != TutorialKey.NONE && progress != null) {
			// Subscribed in Start so it happens once, after the first OnEnable has set progress;
			// without a player at that point it never subscribes.
			progress.ProgressChangeEvent += ProgressChanged;
		}
	}

	/// <summary>
	/// Recomputes the lock from the tutorial list on any progress change and stops listening once
	/// unlocked.
	/// </summary>
	private void ProgressChanged(DataChangeImportance importance) {
		// Check for prereqs
		locked = !progress.ListContains(ProgressID.playerTutorial, prereqKey);

		// No need to keep listening for progress changes
		if (!locked) {
			progress.ProgressChangeEvent -= ProgressChanged;
		}
	}

	private void OnDestroy() {
		if (prereqKey != TutorialKey.NONE && !QuateVia.Game.Exited && progress != null) {
			progress.ProgressChangeEvent -= ProgressChanged;
		}
	}

	/// <summary>
	/// Shows or hides the tutorial objects depending on whether the button is clickable
	/// </summary>
	private void DetermineTutorialObjectsActive() {
		try	{
			bool tutObjectsActive = isClickableMethod() && !locked;

			// Only a change of state goes further, so listeners are not re-added every frame.
			if (tutorialObjectsActive == tutObjectsActive) {
				// State has not changed, do not bother to change anything
				return;
			}

			tutorialObjectsActive = tutObjectsActive;

			// Add or remove button listeners
			if (tutorialObjectsActive) {
				AddClickListener();
			} else {
				RemoveClickListener();
			}

			// Instances are made on first activation and kept; later changes only toggle them.
			if (tutorialObjectsActive && tutorialObjectInstances == null) {
				// We haven't yet instantiated the objects. Do it once.
				tutorialObjectInstances = new GameObject[tutorialObjectPrefabs.Length];

				for (int i = 0; i < tutorialObjectPrefabs.Length; i++) {
					if (tutorialObjectPrefabs[i] == null) {
						// Errors thrown here are caught and logged below, so they do not break
						// Update.
						throw new ArgumentNullException($"Tutorial prefab (index {i}) not set for tutorial button {gameObject.name}");
					}

					// Parented with worldPositionStays false so the hint keeps its prefab layout
					// relative to the button.
					tutorialObjectInstances[i] = Instantiate(tutorialObjectPrefabs[i]);

					if (tutorialObjectInstances[i] == null) {
						throw new InvalidOperationException($"Unable to instantiate tutorial object prefab {tutorialObjectPrefabs[i]} for tutorial button {gameObject.name}");
					}

					// Set prefab as child of this button object;
					tutorialObjectInstances[i].transform.SetParent(transform, false);
				}
			}

			if (tutorialObjectInstances != null) {
				// Show or hide tutorial object based on button state
				foreach (GameObject tutorialObj in tutorialObjectInstances) {
					tutorialObj.SetActive(tutorialObjectsActive);
				}
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}


	private void Update() {
		DetermineTutorialObjectsActive();
	}

	public void OnClickEvent(MouseEvent e) {
		// Clicks only arrive while hints are active, and instances exist by then, so Close can
		// destroy them.
		RemoveClickListener();
		Close();
	}

	public void OnButtonClick() {
		RemoveClickListener();
		Close();
	}

	/// <summary>
	/// Only switching the toggle on counts as the first use.
	/// </summary>
	public void OnToggle(bool value) {
		if (value) {
			RemoveClickListener();
			Close();
		}
	}

	private void Close() {
		// Recording the key makes every later OnEnable destroy this component at once.
		PlayerHandler.CurrentPlayer.progress.AddToList(ProgressID.playerTutorial, key, true);

		// Destroy tutorial objects
		foreach (GameObject tutorialObj in tutorialObjectInstances) {
			Destroy(tutorialObj);
		}

		// Stop listening for events
		Destroy(this);
	}

	/// <summary>
	/// Sets the method to check if buttons are clickable
	/// </summary>
	private void SetIsClickableMethod() {
		// EventDispatcher wins over Selectable; AddClickListener and RemoveClickListener search in
		// the same order, so they reach the same target.
		EventDispatcher eventDispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();

		if (eventDispatcher != null) {
			isClickableMethod = eventDispatcher.IsClickable;
		} else {
			Selectable selectable = gameObject.GetComponentInChildrenRecursive<Selectable>();

			if (selectable != null) {
				isClickableMethod = selectable.IsInteractable;
			}

			if (isClickableMethod == null) {
				Debug.Log(name + " not clickable");
				// Fallback that is never clickable, so the hints never appear.
				isClickableMethod = () => false;
			}
		}
	}

	/// <summary>
	/// Adds a click listener where applicable. Should be called only once.
	/// </summary>
	private void AddClickListener() {
		EventDispatcher eventDispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();

		if (eventDispatcher != null) {
			eventDispatcher.gameObject.AddEventListener<MouseClickedEvent>(OnClickEvent);
		} else {
			Selectable selectable = gameObject.GetComponentInChildrenRecursive<Selectable>();

			if (selectable != null) {
				// Other Selectable types get no listener, so only a Button or Toggle can close the
				// tutorial this way.
				if (selectable is Button) {
					((Button)selectable).onClick.AddListener(OnButtonClick);
				} else if (selectable is Toggle) {
					((Toggle)selectable).onValueChanged.AddListener(OnToggle);
				}
			}
		}
	}

	/// <summary>
	/// Removes the click listener added in AddClickListener-method
	/// </summary>
	private void RemoveClickListener() {
		EventDispatcher eventDispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();

		if (eventDispatcher != null) {
			eventDispatcher.gameObject.RemoveEventListener<MouseClickedEvent>(OnClickEvent);
		} else {
			Selectable selectable = gameObject.GetComponentInChildrenRecursive<Selectable>();

			if (selectable != null) {
				if (selectable is Button) {
					((Button)selectable).onClick.RemoveListener(OnButtonClick);
				} else if (selectable is Toggle) {
					((Toggle)selectable).onValueChanged.RemoveListener(OnToggle);
				}
			}
		}
	}
}
