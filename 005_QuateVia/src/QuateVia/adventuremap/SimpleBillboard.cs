/*
 * Turns the object every frame to face the same way as the main camera, caching the camera's
 * transform once Camera.main exists and skipping frames until then.
 */
using UnityEngine;

namespace QuateVia.adventuremap {
    public class SimpleBillboard : MonoBehaviour {
        private Transform cameraTransform;
        
        void LateUpdate() {
            if( cameraTransform == null ) {
                Camera cam = Camera.main;
                if( cam != null ) {
                    cameraTransform = cam.transform;
                }
                else {
                    return;
                }
            }
            transform.forward = cameraTransform.forward;
        }
    }
}
