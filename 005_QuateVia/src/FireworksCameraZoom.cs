/*
 * Moves the main camera in for the fireworks and back out again. ZoomIn saves every value it
 * changes in fields so that ZoomOut can tween back to them, which means ZoomOut needs a prior
 * ZoomIn. Off the adventure map, it flies the camera toward the avatar and narrows the view; on
 * the adventure map, it raises the MapCamera target and darkens the background and fog. Tween ids
 * go into a shared array so OnDestroy can stop whatever is still running.
 */
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.avatar;
using Prime31.GoKitLite;
using UnityEngine;

public class FireworksCameraZoom : MonoBehaviour
{
    Camera cam;
    float fov;
    float nearClip;
    Vector3 position;
    Quaternion rotation;

    GameObject playerAvatar;

    Vector3 targetOffset;
    float orbitDistance;
    Color bgColor;

    Color fogColor;
    float fogStart;
    float fogEnd;

    /// <summary>
    /// One slot per concurrent tween; ZoomOut reuses the same slots as ZoomIn, so only the latest
    /// tweens are tracked. Zero marks an unused slot.
    /// </summary>
    int[] tweens = new int[5];

    public bool IsAdventureMap { get; set; }

    void Awake()
    {
        cam = Camera.main;
        // The avatar is looked up once here; ZoomIn falls back to the origin when none was found.
        playerAvatar = PlayerAvatar.FindActivePlayerAvatar();
    }

    void OnDestroy()
    {
        // GoKitLite may already be gone when this object is destroyed, so its instance is checked
        // first.
        if (GoKitLite.HasInstance)
        {
            foreach (var t in tweens)
            {
                if (t != 0)
                    GoKitLite.instance.stopTween(t);
            }
        }
    }

    [ContextMenu("ZoomIn")]
    public void ZoomIn(float zoomTime = 1f)
    {
        if (!IsAdventureMap)
        {
	        {
		        fov = cam.fieldOfView;
		        nearClip = cam.nearClipPlane;
		        position = cam.transform.position;
		        rotation = cam.transform.rotation;

		        Vector3 avatarPos = Vector3.zero;
		        if (playerAvatar != null)
		        {
			        avatarPos = playerAvatar.transform.position;
		        }

		        // The camera ends at least 7 units in front of the avatar, at z -8 or less: avatar
		        // z 0 gives -8, and avatar z -3 gives -10.
		        float z = Mathf.Min(avatarPos.z - 7f, -8f);

		        Vector3 targetPos = new Vector3(avatarPos.x, 4, z);
		        // Euler angles in degrees, a near-level pitch of 0.7.
		        Vector3 targetRot = new Vector3(0.7f, 0f, 0);
		        // The near clip plane is set at once rather than tweened, and it is restored only
		        // when the zoom-out position tween completes.
		        cam.nearClipPlane = 1f;


		        var pt = GoKitLite.instance.positionTo(cam.transform, zoomTime, targetPos);
		        pt.setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut);
		        tweens[0] = pt.getId();

		        var rt = GoKitLite.instance.rotationTo(cam.transform, zoomTime, targetRot);
		        rt.setEaseFunction(GoKitLiteEasing.Back.EaseIn);
		        tweens[1] = rt.getId();

		        var ft = new FloatTweenProperty(cam, "fieldOfView", 60f);
		        var fret = GoKitLite.instance.propertyTween(ft, zoomTime);
		        fret.setEaseFunction(GoKitLiteEasing.Exponential.EaseIn);
		        tweens[2] = fret.getId();
	        }
        }
        else
        {
	        {
		        var mapCam = cam.GetComponent<MapCamera>();
		        if (mapCam != null)
		        {
			        targetOffset = mapCam.TargetOffset;
			        orbitDistance = mapCam.orbitDistance;

			        // Tweens the MapCamera target offset 9 units upward from its saved value.
			        var lookUp = new Vector3TweenProperty(mapCam, "TargetOffset", targetOffset + new Vector3(0f, 9, 0f));
			        var tween = GoKitLite.instance.propertyTween(lookUp, zoomTime)
				        .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
			        tweens[0] = tween.getId();
		        }

		        fogColor = RenderSettings.fogColor;
		        bgColor = cam.backgroundColor;
		        // Background and fog colours drop to a quarter and fog distances to three
		        // quarters; for example, a fog start of 20 becomes 15.
		        var bg = new ColorTweenProperty(cam, "backgroundColor", bgColor * 0.25f);
		        tweens[1] = GoKitLite.instance.propertyTween(bg, zoomTime).getId();

		        var fog = new ColorTweenProperty(typeof(RenderSettings), "fogColor", fogColor * 0.25f);
		        tweens[2] = GoKitLite.instance.propertyTween(fog, zoomTime).getId();

		        fogStart = RenderSettings.fogStartDistance;
		        var fogStartP = new FloatTweenProperty(typeof(RenderSettings), "fogStartDistance", fogStart * 0.75f);
		        tweens[3] = GoKitLite.instance.propertyTween(fogStartP, zoomTime).getId();

		        fogEnd = RenderSettings.fogEndDistance;
		        var fogEndP = new FloatTweenProperty(typeof(RenderSettings), "fogEndDistance", fogEnd * 0.75f);
		        tweens[4] = GoKitLite.instance.propertyTween(fogEndP, zoomTime).getId();
	        }
        }
    }

    [ContextMenu("ZoomOut")]
    public void ZoomOut(float zoomTime = 1f, DefaultDelegate closeListener = null)
    {
        if (!IsAdventureMap)
        {
	        GoKitLite.Tween posTween = GoKitLite.instance.positionTo(cam.transform, zoomTime, position);
	        tweens[0] = posTween
		        .setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut)
		        .getId();

	        tweens[1] = GoKitLite.instance.rotationTo(cam.transform, zoomTime, rotation.eulerAngles)
		        .setEaseFunction(GoKitLiteEasing.Back.EaseOut)
		        .getId();

	        var ft = new FloatTweenProperty(cam, "fieldOfView", fov);
	        tweens[2] = GoKitLite.instance.propertyTween(ft, zoomTime)
		        .setEaseFunction(GoKitLiteEasing.Exponential.EaseOut)
		        .getId();

	        // The position tween's completion both restores the near clip plane and calls
	        // closeListener, which is how Fireworks reaches Close.
	        posTween.setCompletionHandler(delegate(Transform trans)
	        {
		        cam.nearClipPlane = nearClip;
		        if (closeListener != null)
			        closeListener();
	        });
        }
        else
        {
	        {
		        var mapCam = cam.GetComponent<MapCamera>();
		        if (mapCam != null)
		        {
			        var lookUp = new Vector3TweenProperty(mapCam, "TargetOffset", targetOffset);
			        var tween = GoKitLite.instance.propertyTween(lookUp, zoomTime)
				        .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
			        tweens[0] = tween.getId();
			        // Snaps the offset to the saved value at the end, then calls closeListener.
			        tween.setCompletionHandler(delegate(Transform tr)
			        {
				        mapCam.TargetOffset = targetOffset;
				        if (closeListener != null)
					        closeListener();
			        });

			        // orbitDistance is set back immediately rather than tweened.
			        mapCam.orbitDistance = orbitDistance;
		        }

		        var bg = new ColorTweenProperty(cam, "backgroundColor", bgColor);
		        tweens[1] = GoKitLite.instance.propertyTween(bg, zoomTime).getId();

		        var fog = new ColorTweenProperty(typeof(RenderSettings), "fogColor", fogColor);
		        var fretF = GoKitLite.instance.propertyTween(fog, zoomTime);
		        tweens[2] = fretF.getId();

		        var fogStartP = new FloatTweenProperty(typeof(RenderSettings), "fogStartDistance", fogStart);
		        tweens[3] = GoKitLite.instance.propertyTween(fogStartP, zoomTime).getId();
		        var fogEndP = new FloatTweenProperty(typeof(RenderSettings), "fogEndDistance", fogEnd);
		        tweens[4] = GoKitLite.instance.propertyTween(fogEndP, zoomTime).getId();

		        // When the fog colour tween ends, all four saved values are written directly.
		        fretF.setCompletionHandler(delegate(Transform tr)
		        {
			        RenderSettings.fogColor = fogColor;
			        RenderSettings.fogStartDistance = fogStart;
			        RenderSettings.fogEndDistance = fogEnd;
			        cam.backgroundColor = bgColor;
		        });
	        }
        }
    }
}
