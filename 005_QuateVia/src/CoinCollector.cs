/*
 * Tracks the level's reward coins in resultStats and animates them. A correct click adds coins
 * right away and spawns a coin at the pointer. Update then steers each gained coin toward
 * coinTarget with growing speed in fixed substeps, leaving a particle trail. On arrival the coin
 * is destroyed, the text refreshes and the correct timeline plays, so the shown count lags the
 * real one. A wrong click subtracts coins, clamps the count at zero and plays the wrong timeline.
 * After one second it spawns a lost coin at the target, which rises and vanishes after two
 * seconds.
 */
using System.Collections.Generic;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine.Playables;

public class CoinCollector : MonoBehaviour
{
	private List<ClickPos> GainedCoins = new List<ClickPos>();
	private List<ClickPos> LostCoins = new List<ClickPos>();
	private TextMeshProUGUI text;
	internal LevelResultStats resultStats = new LevelResultStats();

	public Camera guiCam;
	public ParticleSystem particles;
	public GameObject coinModel;
	public GameObject lostCoinModel;
	public GameObject coinTarget;
	private Canvas canvas;
	public PlayableAsset correctAnim;
	public PlayableAsset wrongAnim;

    public int coinsPerAnswer = 1;

	private void Start()
	{
		//Set the GUI camera.
		if (guiCam == null)
		{
			guiCam = Game.GetGUICamera();
			if (guiCam == null)
			{
				guiCam = Camera.main;
			}
		}

		//Switch off the coin model.
		coinModel.SetActive(false);
		lostCoinModel.SetActive(false);

		//Store the canvas camera.
		canvas = GetComponentInParent<Canvas>();
		// A camera is assigned only if the canvas has none, so MouseToWorldPoint and canvas
		// positions use a camera.
		if(canvas.worldCamera == null)
		{
			canvas.worldCamera = guiCam;
		}

		//Set the text and the first update.
		text = GetComponentInChildren<TextMeshProUGUI>();
		UpdateText();
	}

	public void CorrectClick()
	{
		// The count rises immediately, but the text shows it only when the coin reaches the
		// target.
		resultStats.rewardCoins += coinsPerAnswer;
		//Make a new coin.
		StartCoroutine(CorrectAnimation());
	}

	private System.Collections.IEnumerator CorrectAnimation()
	{
		Vector3 mousePos = guiCam.MouseToWorldPoint();
		GameObject coin = Instantiate(coinModel);
		// Parenting with worldPositionStays keeps the pointer position; zeroing local z then puts
		// the coin flat on its parent's plane.
		coin.transform.SetParent(transform.parent.parent, true);
		coin.transform.position = mousePos;
		Vector3 pos = coin.transform.localPosition;
		pos.z = 0;
		coin.transform.localPosition = pos;
		coin.transform.localScale = new Vector3(1, 1, 1);
		coin.SetActive(true);
		GainedCoins.Add(new ClickPos(coin));
		yield return new WaitForSeconds(2.0f);
	}

	private void UpdateText()
	{
		text.text = "" + resultStats.rewardCoins;
	}

	public void WrongClick()
	{
		// The count is clamped at zero right away, so a later correct click counts in full.
		resultStats.rewardCoins -= coinsPerAnswer;
		if (resultStats.rewardCoins < 0)
		{
			resultStats.rewardCoins = 0;
		}
		StartCoroutine(WrongAnimation());
	}

	private System.Collections.IEnumerator WrongAnimation()
	{
		// Needs a PlayableDirector on this object, as does the arrival step in Update.
		GetComponent<PlayableDirector>().Play(wrongAnim);
		yield return new WaitForSeconds(1.0f);
		//Make a new coin.
		GameObject coin = Instantiate(lostCoinModel);
		coin.transform.SetParent(transform.parent.parent, true);
		coin.transform.position = coinTarget.transform.position;
		coin.transform.localScale = new Vector3(1, 1, 1);
		coin.SetActive(true);
		LostCoins.Add(new ClickPos(coin));
		UpdateText();
	}

	public void Update()
	{
		float dt = Time.deltaTime;
		Vector3 targetPos = coinTarget.transform.position;
		float startLifetime = 0.15f;
		float emitTime = 0.0125f;
		float emitSpeed = 0.1f;
		float accSpeed = 7.0f;
		for (int i = 0; i < GainedCoins.Count; i++)
		{
			ClickPos pos = GainedCoins[i];
			pos.emitValue += dt;

			pos.coin.transform.Rotate(new Vector3(0, dt * 500, dt * 5));

			// Fixed 0.0125 s substeps keep the motion independent of frame rate. For example, a
			// frame of 0.03 s runs two steps and carries 0.005 s into the next frame.
			while (pos.emitValue > emitTime)
			{
				pos.emitValue -= emitTime;
				pos.time += emitTime;

				Vector3 dir = targetPos - pos.coin.transform.position;
				// The direction is normalized, so each step moves speed*0.0125 units. Speed starts
				// at 1 and gains acceleration*0.0125 per step, while acceleration itself grows by
				// 7 per second.
				Vector3 nextPos = pos.coin.transform.position + (dir.normalized * pos.speed) * emitTime;
				pos.acceleration += emitTime * accSpeed;
				pos.speed += emitTime * pos.acceleration;
				pos.coin.transform.position = nextPos;
				ParticleSystem.EmitParams emitparams = new ParticleSystem.EmitParams();
				// Particles are emitted at the target's z, so the trail lies in the target's
				// plane.
				emitparams.position = new Vector3(nextPos.x, nextPos.y, targetPos.z);
				emitparams.velocity = UnityEngine.Random.insideUnitSphere * emitSpeed;
				emitparams.startSize = 0.1f;
				emitparams.startLifetime = startLifetime;
				emitparams.startColor = Color.white;
				particles.Emit(emitparams, 1);

				//Arrive.
				if ((pos.coin.transform.position - targetPos).sqrMagnitude < 0.005f)
				{
					//Add the coin.
					Destroy(pos.coin);
					GainedCoins.RemoveAt(i);
					// Stepping the index back compensates for RemoveAt shifting the list, and
					// break stops the substeps for the removed coin.
					i--;
					UpdateText();
					GetComponent<PlayableDirector>().Play(correctAnim);
					break;
				}
			}
		}

		float lostCoinTTL = 2.0f;
		for (int i = 0; i < LostCoins.Count; i++)
		{
			ClickPos pos = LostCoins[i];
			pos.time += dt;

			pos.coin.transform.Rotate(new Vector3(0, dt * 500, dt * 5));

			// Lost coins drift upward at one unit per second until their two-second life ends.
			pos.coin.transform.position += new Vector3(0, dt * 1, 0);
			if (pos.time > lostCoinTTL)
			{
				Destroy(pos.coin);
				LostCoins.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Per-coin animation state: time counts elapsed seconds, emitValue accumulates frame time
	/// until a substep is due, and speed and acceleration drive the homing motion.
	/// </summary>
	class ClickPos
	{
		public GameObject coin;
		public Image material;
		public float time = 0;
		public float emitValue = 0;
		public float acceleration = 0;
		public float speed = 1;

		public ClickPos(GameObject coin)
		{
			this.coin = coin;
			this.material = coin.GetComponentInChildren<Image>();
		}
	}
}
