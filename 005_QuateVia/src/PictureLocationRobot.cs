/*
 * A test player for the picture-location game that loops forever, pausing up to half a second
 * between steps. When no random clickable was clicked and a trial is active, it uses
 * performanceChance to decide whether to aim correctly. It then picks the movable item and
 * background that the adaptation currently expects, or else the first of each, and places the item
 * there.
 */
using QuateVia.ingame;
using UnityEngine;
using System.Collections;
using System;
using QuateVia.adaptation;
using System.Collections.Generic;

/// <summary>
/// Robot test for Picture Location
/// </summary>
public class PictureLocationRobot : TestRobot {

	public PictureLocationGame PictureLocationModule => _module as PictureLocationGame;

	/// <summary>
	/// Try to find target location for all items/backgrounds.
	/// </summary>
	/// <returns></returns>
	override protected IEnumerator TryToFindTargetAnswer() {
		while (true) {
			if (trialBehaviour != null && !ClickRandomClickable()
				&& PictureLocationModule.activeTrial != null
				&& PictureLocationModule.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active) {
				// For example, a performanceChance of 0.8 aims correctly about four times in five.
				bool correct = UnityEngine.Random.Range(0f, 1f) < performanceChance;
				PictureLocationGameAdaptation adaptation = PictureLocationModule.adaptation as PictureLocationGameAdaptation;

				PictureLocationGameItem[] items = GameObject.FindObjectsOfType<PictureLocationGameItem>();
				PictureLocationGameItem movableToDropZone = null;
				foreach (PictureLocationGameItem item in items) {
					if (item.movable) {
						// When not aiming correctly, the first movable item is taken, which may
						// still be the expected one.
						if (item.itemModel == adaptation.CurrentItem || !correct) {
							movableToDropZone = item;
							break;
						}
					}
				}

				// What the game wants as the next trial
				var background = adaptation.CurrentBack;
				PictureLocationGame.PictureLocationGameBackground matchingDropZone = null;
				foreach (PictureLocationGame.PictureLocationGameBackground dropZone in PictureLocationModule.backs) {
					if (dropZone.model == background || !correct) {
						matchingDropZone = dropZone;
						break;
					}
				}

				if (movableToDropZone != null && matchingDropZone != null) {
					PictureLocationModule.LocateItem(matchingDropZone, movableToDropZone.gameObject, checkCorrect: true);
				}
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.5f));
		}
	}
}
