/*
 * Base for map zones that tell subclasses when the avatar enters or leaves. The box comes from the
 * object's position and world scale at Awake, so later moves or rescales don't change it; a sphere
 * zone uses the largest half-extent as its radius. Each LateUpdate tests the avatar against the
 * zone and calls OnVolumeEnter or OnVolumeExit only when the inside flag changes. Without an
 * avatar at Start, the component disables itself.
 */
using UnityEngine;
using Prime31.GoKitLite;
using UnityEngine.Events;

namespace QuateVia.adventuremap {
public abstract class BaseMapVolume : MonoBehaviour {
	public enum VolumeType {
		Box,
		Sphere
	}
	[SerializeField] protected VolumeType volumeType = VolumeType.Box;
	
	private Transform playerAvatarTransform;
	private Bounds volumeBounds;
	private float volumeRadius;
	protected bool playerInside;

	protected abstract void OnVolumeEnter(Transform playerTransform);
	protected abstract void OnVolumeExit(Transform playerTransform);

	protected virtual void Awake() {
		volumeBounds.center = transform.position;
		volumeBounds.size = transform.lossyScale;
		// Example: scale (4, 2, 6) gives half-extents (2, 1, 3) and a radius of 3.
		volumeRadius = Mathf.Max(Mathf.Max(volumeBounds.extents.x,volumeBounds.extents.y),volumeBounds.extents.z);
	}

	protected virtual void Start() {
		if (AvatarNavigator.HasInstance) {
			playerAvatarTransform = AvatarNavigator.Instance.transform;
		}

        if (playerAvatarTransform == null) {
			Debug.LogError("Didn't find avatar transform!");
			enabled = false;
		}
	}

	void LateUpdate() {
		if (volumeType == VolumeType.Box) {
			if (volumeBounds.Contains(playerAvatarTransform.position)) {
				if (!playerInside) {
					CallVolumeEnter();
				}
			} else {
				if (playerInside) {
					CallVolumeExit();
				}
			}
		}
		else {
		    // Unlike the box, the sphere test uses the current transform position.
		    if ((playerAvatarTransform.position - transform.position).sqrMagnitude < volumeRadius*volumeRadius) {
                if (!playerInside) {
                    CallVolumeEnter();
                }
            }
            else {
                if (playerInside) {
                    CallVolumeExit();
                }
            }
        }
	}

	void CallVolumeEnter() {
		playerInside = true;
		OnVolumeEnter(playerAvatarTransform);
	}

	void CallVolumeExit() {
		playerInside = false;
		OnVolumeExit(playerAvatarTransform);
	}

	protected virtual Color GetVolumeColor() {
		// Green while the avatar is inside, cyan outside, both at quarter alpha.
		return playerInside ? new Color(0.0f, 1, 0.3f, 0.25f) : new Color(0.0f, 1, 1, 0.25f);
	}
}
}
