/*
 * Changes the map camera's orbit targets while the player is inside this volume and restores the
 * camera's authored values on exit. On entry it writes distance, angles and target offset into
 * MapCamera. These come from the cameraParams asset when one is assigned and from the volume's own
 * serialized fields otherwise, and MapCamera then eases toward them. The static ActiveCameraVolume
 * records the most recently entered volume, and only that volume restores the camera on exit.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class MapCameraVolume : BaseMapVolume
    {
        [Header("Camera Settings (if no params asset)")]

        public bool overrideDistance = true;
        
        [SerializeField]
        private float orbitDistance = 20.0f;

        [SerializeField]
        private bool overrideHorizontalAngle = true;    //In situations where the player can change the camera angle, one needs to be able to not override the old one

        [SerializeField]
        private bool overrideVerticalAngle = true;    //In situations where the player can change the camera angle, one needs to be able to not override the old one

        [Header("Params Asset")]
        public MapCameraParams cameraParams;

        [SerializeField]
        private float orbitAngleHorizontal;

        [SerializeField]
        private float orbitAngleVertical;

        [SerializeField]
        private bool overrideTargetOffset;

        [SerializeField]
        private Vector3 targetOffset;

        private MapCamera mapCamera;
        /// <summary>
        /// Static state outlives a scene, so every volume's Awake clears it.
        /// </summary>
        public static MapCameraVolume ActiveCameraVolume { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            ActiveCameraVolume = null;
        }

        protected override void Start()
        {
            base.Start();

            // The camera is found through AdventureMap's camera reference; if it has no MapCamera
            // the volume disables itself, and the null checks in the enter and exit hooks leave
            // the camera untouched.
            Camera mapCam = AdventureMap.Instance.MapCamera;
            if (mapCam != null)
            {
                mapCamera = mapCam.GetComponent<MapCamera>();
            }
            
            if (mapCamera == null)
            {
                Debug.LogError("Failed to find MapCamera!");
                enabled = false;
            }
        }

        private void OnDestroy()
        {
            // Keeps a destroyed volume from remaining reported as active.
            if (ActiveCameraVolume == this)
                ActiveCameraVolume = null;
        }

        protected override void OnVolumeEnter(Transform playerTransform)
        {
            // Claimed even when mapCamera is missing, so a later exit from an older overlapping
            // volume still sees that it is no longer active.
            ActiveCameraVolume = this;
            
            if (mapCamera != null)
            {
                // Use the new parameters asset if it exists, otherwise fall back to local params.
                if (cameraParams != null)
                {
                    // With an asset assigned, the local fields and local override flags are
                    // ignored entirely.
                    if (cameraParams.overrideDistance)
                    {
                        // These assignments change targets, not current values, so the camera
                        // glides there over roughly 1 to 1.5 s.
                        mapCamera.orbitDistance = cameraParams.orbitDistance;
                    }
                    
                    if (cameraParams.overrideHorizontalAngle)
                    {
                        mapCamera.orbitAngleHorizontal = cameraParams.orbitAngleHorizontal;
                    }
                    
                    if (cameraParams.overrideVerticalAngle)
                    {
                        mapCamera.orbitAngleVertical = cameraParams.orbitAngleVertical;
                    }
                    
                    if (cameraParams.overrideTargetOffset)
                    {
                        mapCamera.TargetOffset = cameraParams.targetOffset;
                    }
                }
                else
                {
                    if (overrideDistance)
                    {
                        mapCamera.orbitDistance = orbitDistance;
                    }
                    
                    if (overrideHorizontalAngle)
                    {
                        mapCamera.orbitAngleHorizontal = orbitAngleHorizontal;
                    }
                    
                    if (overrideVerticalAngle)
                    {
                        mapCamera.orbitAngleVertical = orbitAngleVertical;
                    }
                    
                    if (overrideTargetOffset)
                    {
                        mapCamera.TargetOffset = targetOffset;
                    }   
                }
            }
        }

        protected override void OnVolumeExit(Transform playerTransform)
        {
            // Leaving an older volume after entering a newer one changes nothing: enter A, enter
            // B, exit A leaves B's settings in place.
            if (ActiveCameraVolume == this)
            {
                ActiveCameraVolume = null;
                
                if (mapCamera != null)
                {
                    // Use the new parameters asset if it exists, otherwise fall back to local params.
                    if (cameraParams != null)
                    {
                        // Restores the values recorded in MapCamera.Start, not whatever an earlier
                        // volume had set. The same flags as on entry are checked, so only values
                        // this volume changed are reset.
                        if (cameraParams.overrideDistance)
                        {
                            mapCamera.orbitDistance = mapCamera.OriginalOrbitDistance;
                        }
                        
                        if (cameraParams.overrideHorizontalAngle)
                        {
                            mapCamera.orbitAngleHorizontal = mapCamera.OriginalAngleHorizontal;
                        }
                        
                        if (cameraParams.overrideVerticalAngle)
                        {
                            mapCamera.orbitAngleVertical = mapCamera.OriginalAngleVertical;
                        }
                        
                        if (cameraParams.overrideTargetOffset)
                        {
                            mapCamera.TargetOffset = mapCamera.OriginalTargetOffset;
                        }
                    }
                    else
                    {
                        if (overrideDistance)
                        {
                            mapCamera.orbitDistance = mapCamera.OriginalOrbitDistance;
                        }
                        
                        if (overrideHorizontalAngle)
                        {
                            mapCamera.orbitAngleHorizontal = mapCamera.OriginalAngleHorizontal;
                        }
                        
                        if (overrideVerticalAngle)
                        {
                            mapCamera.orbitAngleVertical = mapCamera.OriginalAngleVertical;
                        }
                        
                        if (overrideTargetOffset)
                        {
                            mapCamera.TargetOffset = mapCamera.OriginalTargetOffset;
                        }                        
                    }
                }
            }
        }
    }
}
