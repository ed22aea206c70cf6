/*
 * Runs a one-shot fireworks show. It centres itself on the avatar, dims the scene, hides the map
 * GUI and asks the sibling FireworksCameraZoom to zoom in, then launches twelve rockets while the
 * avatar dances. After that it restores lighting and zooms out, and the zoom's completion calls
 * Close, which re-enables the map, notifies closeListener and destroys the object. The adventure
 * map and the other map screen take different branches throughout, chosen once in Start.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.avatar;
using QuateVia.levelselector;
using QuateVia.levelselector.map;
using QuateVia.ui;
using Prime31.GoKitLite;
using UnityEngine;

public class Fireworks : MonoBehaviour
{
	public event DefaultDelegate closeListener;

	public GameObject fireworkPrefab;
	public float transitionTime = 1f;

	/// <summary>
	/// Holds the directional light's intensity, saved before dimming and restored at the end; it
	/// stays 0 when no light was found.
	/// </summary>
	float intensity;

	Color ambientColor;

	Light directionalLight;

	GameObject avatar;

	/// <summary>
	/// Holds the canvases hidden by SetModuleInputsEnabled; null means nothing is currently hidden.
	/// </summary>
	GUIHandler.StoredCanvas[] storedCanvases;

	bool isAdventureMap;

	private void Start()
	{
		isAdventureMap = AdventureMapLevelSelector.HasInstance;
		StartCoroutine(FireworksRoutine());
	}

	IEnumerator<WaitForSeconds> FireworksRoutine()
	{
		avatar = PlayerAvatar.FindActivePlayerAvatar();
		if (avatar != null)
		{
			if (isAdventureMap)
			{
				transform.position = avatar.transform.position;
			}
			else
			{
				// Off the adventure map, only x follows the avatar; y is pinned to 0 and z is
				// kept.
				transform.position = new Vector3(avatar.transform.position.x, 0, transform.position.z);
			}
		}
		else
		{
			transform.position = new Vector3(Camera.main.transform.position.x, 0, transform.position.z);
		}

		GameObject directionalLightObj = isAdventureMap ? null : GameObject.Find("Directional light");
		intensity = 0f;
		if (directionalLightObj != null)
		{
			directionalLight = directionalLightObj.GetComponent<Light>();
			intensity = directionalLight.intensity;

			var _ = new FloatTweenProperty(directionalLight, "intensity", 0.1f, isRelative: false);

			GoKitLite.instance.propertyTween(_, transitionTime)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		}

		// FireworksCameraZoom must sit on the same GameObject; it learns the map type before
		// SetMapStuffEnabled and ZoomIn run.
		FireworksCameraZoom camZoom = GetComponent<FireworksCameraZoom>();
		camZoom.IsAdventureMap = isAdventureMap;
		SetMapStuffEnabled(false);
		camZoom.ZoomIn(transitionTime);

		yield return new WaitForSeconds(1f);

		if (avatar != null)
		{
			if (!isAdventureMap)
			{
				GameObject lookTarget = GameObject.Find("Avatar Facing Point");
				if (lookTarget != null)
					lookTarget.transform.position = transform.position;

				GameObject wrapper = GameObject.Find("Avatar Facing Wrapper");
				if (wrapper != null)
				{
					AvatarMovementMonitor avatarMon = wrapper.GetComponent<AvatarMovementMonitor>();
					avatarMon.faceTargetWhenIdling = true;
				}
			}
			var anim = avatar.GetComponentInChildren<Animator>();
			anim.SetBool("Dance", true);
		}

		WaitForSeconds wait = new WaitForSeconds(0.7f);
		// Twelve launches 0.7 s apart take about 8.4 s. The adventure map scatters them over a 6
		// by 6 square and shoots them 17 units high without lights; otherwise they spread 10 units
		// along x at the default height with lights.
		for (int i = 0; i < 12; ++i)
		{
			Vector3 pos;
			if (isAdventureMap)
				pos = new Vector3(Random.Range(-3f, 3f), 0f, Random.Range(-3f, 3f));
			else
				pos = new Vector3(Random.Range(-5f, 5f), 0f, 0f);

			var fObj = ObjectPool.Spawn(fireworkPrefab, transform, pos);

			var f = fObj.GetComponent<Firework>();
			if (f != null)
			{
				if (isAdventureMap)
					f.Shoot(17f, false);
				else
					f.Shoot();
			}
			yield return wait;
		}

		// On the adventure map the dance stops here, before the final wait; elsewhere Close stops
		// it.
		if (isAdventureMap)
		{
			if (avatar != null)
			{
				var anim = avatar.GetComponentInChildren<Animator>();
				anim.SetBool("Dance", false);
			}
		}
		yield return new WaitForSeconds(3f);

		if (directionalLight != null)
		{
			var _ = new FloatTweenProperty(directionalLight, "intensity", intensity, isRelative: false);

			// With the default transitionTime of 1, this restore takes 0.95 s and finishes just
			// before the 1 s zoom-out calls Close.
			GoKitLite.instance.propertyTween(_, transitionTime - 0.05f)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		}

		camZoom.ZoomOut(1f, Close);
	}

	void SetMapStuffEnabled(bool value)
	{
		SetModuleInputsEnabled(value, true);
		GInput.inputEnabled = value;

		if (!isAdventureMap)
		{
			var map = GameModule.FindModule<MapScreen>();

			if (map != null)
			{
				var sky = map.transform.Find("SkyGradient");
				if (sky != null)
				{
					sky.gameObject.SetActive(!value);
					Vector3 pos = sky.position;
					pos.x = Camera.main.transform.position.x;
					sky.position = pos;
				}

				if (value)
				{
					StartCoroutine(map.levelCreator.LastLevel.pathCreator.FadeInAll(0.5f));
					StartCoroutine(map.levelCreator.LastLevel.levels.FadeInAll(0.5f));
				}
				else
				{
					StartCoroutine(map.levelCreator.LastLevel.pathCreator.FadeOutAll(0.5f));
					StartCoroutine(map.levelCreator.LastLevel.levels.FadeOutAll(0.5f));
				}
			}

			
			// The ambient colour is saved when disabling and restored when enabling, so a disable
			// call must come first or the restore writes an unset colour.
			if (!value)
			{
				ambientColor = RenderSettings.ambientLight;
				RenderSettings.ambientLight = new Color(0.1f, 0.1f, 0.1f);
			}
			else
			{
				RenderSettings.ambientLight = ambientColor;
			}
		}
	}

	void Close()
	{
		if (!isAdventureMap)
		{
			if (avatar != null)
			{
				var anim = avatar.GetComponentInChildren<Animator>();
				anim.SetBool("Dance", false);
			}
		}

		SetMapStuffEnabled(true);

		if (closeListener != null)
			closeListener();

		Destroy(gameObject);
	}

	public void SetModuleInputsEnabled(bool value, bool hideGUI = false)
	{
		GInput.inputEnabled = value;

		if (value)
		{
			if (storedCanvases != null)
				GUIHandler.RestoreCanvases(storedCanvases);
			storedCanvases = null;
		}
		else
		{
			// Guarded so a second disable does not overwrite the canvases saved by the first.
			if (storedCanvases == null)
				storedCanvases = GUIHandler.DisableCanvases(hideGUI);
		}

		GameModule mod = GameModule.FindModule();

		if (mod != null)
		{
			ILevelSelectorInput input = mod.GetComponent<ILevelSelectorInput>();
			if (input != null)
			{
				input.EnableInputs = value;
			}
		}
	}
}
