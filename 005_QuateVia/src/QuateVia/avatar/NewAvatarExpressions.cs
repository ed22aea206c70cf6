/*
 * Blends a character's facial blend shapes from one named expression to another and lets each
 * lapse after a hold time. Setting CurrentExpression fetches target weights from expressionsData,
 * snapshots the current weights as the start point and restarts the transition clock. LateUpdate
 * then eases from start to target and pushes the result to the head and eyebrow meshes every
 * frame. SetupSkins must run first, from Awake or a caller, because it creates the three weight
 * arrays everything else shares.
 */
using UnityEngine;
using Candlelight;
using System;

namespace QuateVia.avatar
{
	public class NewAvatarExpressions : BaseAvatarExpressions
	{
		[SerializeField] private SkinnedMeshRenderer headMesh;
		[SerializeField] private SkinnedMeshRenderer eyeBrowMesh;
		private SkinnedMeshRenderer[] skins;
		[Space]
		[SerializeField] private AvatarExpressionsData expressionsData;
		[PropertyBackingField("ExpressionScale", typeof(RangeAttribute), 0f, 1f)]
		[SerializeField] private float _expressionScale = 1f;
		/// <summary>
		/// Scales every weight in UpdateSkins and is clamped to 0..1, so at 0.5 a stored weight of
		/// 1 reaches the mesh as 50.
		/// </summary>
		public float ExpressionScale {
			get {
				return _expressionScale;
			}
			set {
				_expressionScale = Mathf.Clamp01(value);
			}
		}
		public float expressionTransitionTime = 0.25f;
		public float minExpressionDuration;
		private string _currentExpression;
		/// <summary>
		/// currentShapeValues is what the meshes show now, previousShapeValues is where the running
		/// transition started and targetShapeValues is where it ends; all three have the length set
		/// in SetupSkins.
		/// </summary>
		private float[] currentShapeValues;
		private float[] targetShapeValues;
		private float[] previousShapeValues;
		private float transitionTime;
		private float transitionDuration;
		private float expressionTime;
		public string CurrentExpression {
			get {
				return _currentExpression;
			}
			set {
				_currentExpression = value;
				if (expressionsData != null) {
					expressionsData.GetBlendShapeValues(value, ref targetShapeValues, true);

					// The current weights are copied, so a change in mid-transition starts from
					// the partly blended pose instead of jumping.
					for (var i = 0; i < previousShapeValues.Length; i++) {
						previousShapeValues[i] = currentShapeValues[i];
					}
				}
				transitionTime = 0;
				// The 0.01 floor keeps LateUpdate's division away from zero when
				// expressionTransitionTime is 0 or negative.
				transitionDuration = Mathf.Max(0.01f, expressionTransitionTime);
			}
		}

		public override void SetCurrentExpression(string expressionName, float holdForSeconds)
		{
			CurrentExpression = expressionName;
			if (!holdExpression && !string.IsNullOrEmpty(expressionName))
			{
				// Example: minExpressionDuration 1 and holdForSeconds 0.5 give a 1 second timer.
				expressionTime = Mathf.Max(minExpressionDuration, holdForSeconds);
			}
		}

		public override void SetCurrentExpression(string expressionName)
		{
			SetCurrentExpression(expressionName, DEFAULT_EXPRESSION_DURATION);
		}

		[ContextMenu("Set random expression")]
		public void SetRandomExpression()
		{
			SetCurrentExpression(expressionsData.GetRandomExpressionName(), DEFAULT_EXPRESSION_DURATION);
		}

		void Awake()
		{
			// Without both meshes the component disables itself; SetupSkins enables it again once
			// it receives them.
			if (headMesh == null || eyeBrowMesh == null)
			{
				enabled = false;
				return;
			}

			SetupSkins(headMesh, eyeBrowMesh);
		}

		private void Start()
		{
			if (Happiness >= 0.5f)
			{
				SetCurrentExpression(ExpressionName.Smile);
			}
			else if (Happiness <= -0.5f) {
				SetCurrentExpression(ExpressionName.Sad);
			}
		}

		public void SetupSkins(SkinnedMeshRenderer headRenderer, SkinnedMeshRenderer eyeBrowRenderer) {
			if (headRenderer == null || eyeBrowRenderer == null) {
				throw new ArgumentNullException("Head and/or eye brow renderer is null!");
			}
			this.headMesh = headRenderer;
			this.eyeBrowMesh = eyeBrowRenderer;

			skins = new SkinnedMeshRenderer[2] { headMesh, eyeBrowMesh };
			// Each array gets one entry fewer than BlendShape has values, and UpdateSkins reads
			// entries 0 to 11.
			var blendShapeCount = Enum.GetValues(typeof(BlendShape)).Length - 1;
			currentShapeValues = new float[blendShapeCount];
			targetShapeValues = new float[blendShapeCount];
			previousShapeValues = new float[blendShapeCount];
			enabled = true;
		}


		void UpdateSkins()
		{
			var blendScale = 100f * ExpressionScale;
			for (int i = 0; i < skins.Length; i++)
			{
				var skin = skins[i];
				if (skin != null)
				{
					// The head mesh receives the twelve values at blend shape indices 1 to 12, and
					// the eyebrow mesh at 0 to 11.
					var blendShapeIndexOffset = i == 0 ? 0 : -1;
					skin.SetBlendShapeWeight(1 + blendShapeIndexOffset, currentShapeValues[ 0] * blendScale);
					skin.SetBlendShapeWeight(2 + blendShapeIndexOffset, currentShapeValues[ 1] * blendScale);
					skin.SetBlendShapeWeight(3 + blendShapeIndexOffset, currentShapeValues[ 2] * blendScale);
					skin.SetBlendShapeWeight(4 + blendShapeIndexOffset, currentShapeValues[ 3] * blendScale);
					
					skin.SetBlendShapeWeight(5 + blendShapeIndexOffset, currentShapeValues[ 4] * blendScale);
					skin.SetBlendShapeWeight(6 + blendShapeIndexOffset, currentShapeValues[ 5] * blendScale);
					skin.SetBlendShapeWeight(7 + blendShapeIndexOffset, currentShapeValues[ 6] * blendScale);
					skin.SetBlendShapeWeight(8 + blendShapeIndexOffset, currentShapeValues[ 7] * blendScale);
					
					skin.SetBlendShapeWeight(9 +  blendShapeIndexOffset, currentShapeValues[ 8] * blendScale);
					skin.SetBlendShapeWeight(10 + blendShapeIndexOffset, currentShapeValues[ 9] * blendScale);
					skin.SetBlendShapeWeight(11 + blendShapeIndexOffset, currentShapeValues[10] * blendScale);
					skin.SetBlendShapeWeight(12 + blendShapeIndexOffset, currentShapeValues[11] * blendScale);
				}
			}
		}

		void LateUpdate()
		{
			if (transitionTime < transitionDuration)
			{
				transitionTime += Time.deltaTime;
				// On the last step t passes 1, and SmoothStep clamps it, so the weights land
				// exactly on the target. For example, with a 0.25 s duration, 0.125 s in gives t
				// 0.5, halfway.
				var t = transitionTime / transitionDuration;
				for (int i = 0; i < currentShapeValues.Length; i++) {
					currentShapeValues[i] = Mathf.SmoothStep(previousShapeValues[i], targetShapeValues[i], t);
				}
			}

			UpdateSkins();

			if (!holdExpression)
			{
				if (expressionTime > 0)
				{
					expressionTime -= Time.deltaTime;
					if (expressionTime <= 0)
					{
						// Clearing the name starts a fresh transition from the current weights
						// toward whatever expressionsData returns for null.
						CurrentExpression = null;
					}
				}
			}
		}
	}
}
