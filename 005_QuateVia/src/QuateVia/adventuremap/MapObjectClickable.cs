/*
 * Turns pointer clicks on a map object into its onClick event, either at once or after the avatar
 * has walked up to the object and turned toward it. For avatar activation, OnPointerClick starts
 * the facing coroutine when the avatar is already in range and idle. Otherwise it asks
 * AvatarNavigator to walk there, with AvatarStopped as the arrival callback. While walking, the
 * navigator calls NavigationUpdate, which brakes and stops the avatar near the object. On arrival,
 * PerformClick checks the range again and runs ClickWhenFacing. That coroutine sets clickHandled,
 * which makes later PerformClick calls for the same click do nothing.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using UnityEngine.Events;
using UnityEngine.AI;
using UnityEngine.EventSystems;

namespace QuateVia.adventuremap {
	/// <summary>
	/// Behaviour that allows to click on map objects, player will navigate to
	/// the map object first.
	/// </summary>
	public class MapObjectClickable : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

		/// <summary>
		/// Event triggered when this object is clicked.
		/// </summary>
		public UnityEvent onClick = new UnityEvent();

		/// <summary>
		/// Event triggered whengame object is pointed at with the mouse ( or 
		/// selected and focused with TAB )
		/// </summary>
		[Space]
		public UnityEvent onPointerEnter = new UnityEvent();
		public UnityEvent onPointerExit = new UnityEvent();

		/// <summary>
		/// The max distance from clickable avatar can be for the click to happen
		/// </summary>
		[Tooltip("The max distance from clickable avatar can be for the click to happen")]
		public float avatarActivationRadius = 2f;


		/// <summary>
		/// UserClick invokes onClick straight from the pointer event. AvatarActivated needs an
		/// AvatarNavigator instance, and the click is ignored without one.
		/// </summary>
		[Tooltip("Does the avatar need to navigate to the object in order for click to happen?")]
		public ActivationType clickActivationType;


		/// <summary>
		/// Added to the object's position as the navigation target, but only when
		/// applyNavigationOffset is set.
		/// </summary>
		[SerializeField]
		private Vector3 navigationOffset = Vector3.zero;

		// Whether it is required for the avatar to face the map object once
		// it has been navigated to.
		[SerializeField]
		private bool avatarMustFaceObject = true;

		public enum ActivationType {
			AvatarActivated, // The avatar needs to navigate to the object
			UserClick // Any click on the map object is sufficient
		}

		// We need to access avatar's agent radius for some calculations, cache it for optimal access
		private float avatarAgentRadius = -1;

		[SerializeField]
		private bool applyNavigationOffset;

		[SerializeField]
		private bool ObjectMustFaceAvatar;

		/// <summary>
		/// Set by ComputeActivationDistance before each navigation and read on every
		/// NavigationUpdate call during that walk.
		/// </summary>
		private float currentActivationDistance;

		private void Start() {
		}

		/// <summary>
		/// Check boxes, if this class can be used.
		/// </summary>
		public bool CanClick() {
			// Disabling the component makes every click path, including pending coroutines, skip
			// onClick.
			if (onClick == null || !enabled) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Kept so FaceAvatar can stop a running turn before starting a new one.
		/// </summary>
		private Coroutine makeObjectFacePlayerRoutine;

		private bool clickHandled;

		public void OnPointerClick(PointerEventData eventData) {
			// Clicks while the game is paused are dropped entirely and are not queued.
			if (!CanClick() || Game.Paused) return;
			if (clickActivationType == ActivationType.UserClick) {
				onClick.Invoke();
			} else if (clickActivationType == ActivationType.AvatarActivated && AvatarNavigator.HasInstance) {
				AvatarNavigator avatarNav = AvatarNavigator.Instance;
				if (avatarNav == null) {
					Debug.LogWarning("Avatar navigator was not found in click handling?");
					return;
				}
				// Reset so that the arrival callback of this new click may fire onClick again.
				clickHandled = false;
				// The radius is read from the avatar's NavMeshAgent on the first avatar click
				// only, then reused.
				if (avatarAgentRadius < 0) {
					avatarAgentRadius = avatarNav.GetComponent<NavMeshAgent>().radius;
				}
				Vector3 myPos;
				if (applyNavigationOffset) {
					myPos = transform.position + navigationOffset;
				} else {
					myPos = transform.position;
				}
				Vector3 avatarPos = avatarNav.transform.position;
				Vector3 dif = avatarPos - myPos;
				// Height is ignored, so range checks work on the ground plane.
				dif.y = 0;
				if (!applyNavigationOffset) {
					// With no offset, the walk target moves 1 unit toward the avatar. For an
					// object at (0,0,0) and the avatar at (5,0,0), the avatar is sent to (1,0,0).
					myPos += dif.normalized * 1f;
				}
				// The range check uses the distance to the unshifted target, computed before the
				// 1-unit shift.
				if (dif.magnitude <= avatarActivationRadius) {
					// If the avatar is in range but still moving, this click does nothing.
					if (!avatarNav.GetComponent<AvatarLocomotion>().IsMoving) {
						// Wait until avatar is facing us
						StartCoroutine(ClickWhenFacing());
					}
				} else {
					ComputeActivationDistance(avatarNav);
					// AvatarStopped is the arrival callback, and avatarActivationRadius is passed
					// as the stopping distance. A false return means no walk was started, so only
					// a warning is logged.
					if (avatarNav.NavigateTo(myPos, this, -1, AvatarStopped, avatarActivationRadius)) {
						if (Game.IsDebugBuild) {
							Debug.Log("Navigating to " + gameObject.name + " at " + transform.position + ", dist: " + dif.magnitude + "..");
						}
					} else {
						Debug.LogWarning("Cannot navigate to " + gameObject.name + " at " + transform.position);
					}
				}
			}

		}

		/// <summary>
		/// Called by the map object navigator when it is updating the movement. This method is called when this object is navigator's
		/// active clickable object.
		/// We must check if the avatar has approached this object so much that it should stop the movement and activate.
		/// </summary>
		/// <param name="avatarNav">Object's avatar navigator instance.</param>
		/// <param name="avatarAgent">Avatar agent instance.</param>
		internal void NavigationUpdate(AvatarNavigator avatarNav, NavMeshAgent avatarAgent) {
			Vector3 myPos = transform.position + (applyNavigationOffset ? navigationOffset : Vector3.zero);
			Vector3 avatarPos = avatarNav.transform.position;
			Vector3 dif = avatarPos - myPos;
			dif.y = 0;
			// Braking begins only inside the activation distance, and velocity shrinks by 15% on
			// each call made there.
			if (dif.sqrMagnitude <= currentActivationDistance * currentActivationDistance) {
				avatarAgent.velocity *= 0.85f;
				float dist = dif.magnitude;
				// Stops once speed is below about 1.73 (squared below 3) or the avatar is within
				// half the distance. For a distance of 2, that means closer than 1 unit.
				if (avatarAgent.velocity.sqrMagnitude < 3 || dist < currentActivationDistance * 0.50f) {
					avatarNav.StopNavigating();
				}
			}
		}

		private void ComputeActivationDistance(AvatarNavigator avatarNav) {
			// Example: an avatar radius of 0.5 and a non-carving capsule obstacle of radius 1 give
			// 0.5 + 0.3 + 1 = 1.8. The Max below then raises this to an avatarActivationRadius of
			// 2.
			currentActivationDistance = avatarAgentRadius + 0.3f;
			var obstacle = GetComponentInChildren<NavMeshObstacle>();
			if (obstacle != null && !obstacle.carving && obstacle.shape == NavMeshObstacleShape.Capsule) {
				currentActivationDistance += obstacle.radius;
			} else {
				var agent = GetComponentInChildren<NavMeshAgent>();
				if (agent != null) {
					currentActivationDistance += agent.radius;
				}
			}
			// The result is never below 0.5 or below avatarActivationRadius.
			currentActivationDistance = Mathf.Max(avatarActivationRadius, Mathf.Max(0.5f, currentActivationDistance));
		}

		/// <summary>
		/// Called when avatar has navigated to the object and can interact with the object.
		/// </summary>
		/// <param name="avatarNav">Object's avatar navigator instance.</param>
		internal void PerformClick(AvatarNavigator avatarNav) {
			if (!clickHandled && avatarNav != null && CanClick()) {
				Vector3 myPos;
				if (applyNavigationOffset) {
					myPos = transform.position + navigationOffset;
				} else {
					myPos = transform.position;
				}
				Vector3 avatarPos = avatarNav.transform.position;
				Vector3 dif = avatarPos - myPos;
				dif.y = 0;
				// If the avatar stopped outside the radius, the click is silently dropped.
				if (dif.sqrMagnitude <= avatarActivationRadius * avatarActivationRadius) {
					// Unity cannot start a coroutine on an inactive object, so onClick is invoked
					// directly without the facing step.
					if (gameObject == null || !gameObject.activeSelf || !gameObject.activeInHierarchy) {
						// Something went wrong previously...
						onClick.Invoke();
					} else {
						StartCoroutine(ClickWhenFacing());
					}
				}
			}
		}

		private IEnumerator ClickWhenFacing() {
			// Set first, so any later PerformClick for this click cannot start a second coroutine.
			clickHandled = true;

			if (ObjectMustFaceAvatar) {
				FaceAvatar();
			}

			if (avatarMustFaceObject) {
				AvatarNavigator avatarNav = AvatarNavigator.Instance;
				AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();
				// If the avatar starts moving before it faces the object, the loop ends and
				// onClick is never invoked.
				while (!locomotion.IsMoving) {
					Vector3 dirToTgt = transform.position - avatarNav.transform.position;
					dirToTgt.y = 0;
					Quaternion angleToTgt = Quaternion.LookRotation(dirToTgt);
					// The avatar counts as facing once its yaw is within 10 degrees of the
					// direction to the object's own position, ignoring any navigation offset.
					if (Mathf.Abs(Mathf.DeltaAngle(angleToTgt.eulerAngles.y, avatarNav.transform.rotation.eulerAngles.y)) < 10) {
						if (CanClick()) {
							onClick.Invoke();
						}
						yield break;
					} else {
						// Turning speed depends on frame time: at 60 fps each frame closes about a
						// sixth of the remaining angle.
						avatarNav.transform.rotation = Quaternion.Lerp(avatarNav.transform.rotation, angleToTgt, Time.deltaTime * 10);
					}
					yield return null;
				}
			} else if (CanClick()) {
				onClick.Invoke();
			}

		}

		/// <summary>
		/// Faces the player.
		/// </summary>
		public void FaceAvatar() {
			// Only one turning routine runs at a time, and a new call restarts it.
			if (makeObjectFacePlayerRoutine != null) {
				StopCoroutine(makeObjectFacePlayerRoutine);
			}
			makeObjectFacePlayerRoutine = StartCoroutine(MakeObjectFacePlayer());
		}

		IEnumerator MakeObjectFacePlayer() {
			AvatarNavigator avatarNav = AvatarNavigator.Instance;
			AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();
			// The object turns toward the avatar each frame, at rate Time.deltaTime * 8, until the
			// avatar starts moving or the loop exits.
			while (!locomotion.IsMoving) {
				try {
					Vector3 dirToTgt = avatarNav.transform.position - transform.position;
					dirToTgt.y = 0;
					Quaternion angleToTgt = Quaternion.LookRotation(dirToTgt);
					if (Mathf.Abs(Mathf.DeltaAngle(angleToTgt.eulerAngles.y, transform.rotation.eulerAngles.y)) < 10) {
						yield break;
					} else {
						transform.rotation = Quaternion.Lerp(transform.rotation, angleToTgt, Time.deltaTime * 8);
					}
				} catch (Exception e) {
					Debug.LogException(e);
					yield break;
				}
				yield return null;
			}
		}

		private void AvatarStopped() {
			// Unity's overloaded equality makes this true for a destroyed component, so the
			// callback does nothing after the object is gone.
			if (this == null) return; // Can happen if navigating when disabled
			AvatarNavigator avatarNav = AvatarNavigator.Instance;
			PerformClick(avatarNav);
		}

		public void OnPointerEnter(PointerEventData eventData) {
			if (onPointerEnter != null) {
				onPointerEnter.Invoke();
			}
		}

		public void OnPointerExit(PointerEventData eventData) {
			if (onPointerExit != null) {
				onPointerExit.Invoke();
			}
		}

	}
}
