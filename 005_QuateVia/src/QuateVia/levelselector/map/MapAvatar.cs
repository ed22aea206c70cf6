/*
 * Drives the map avatar's idle behaviour. It aims the eyes at a point in front of the hat, and
 * after 30 seconds spent in the idle state it fires a random long idle animation. Calling
 * PlayerMoved restarts the count.
 */
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class MapAvatar : MonoBehaviour {
		float waitBeforeNextAnimation = 30f;

		public string[] longIdleAnimations;

		private int idleHash;
		private Animator animator;
		public float timeIdled = 0f;

		private void Start() {
			animator = transform.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
			// The state the animator is in at start is taken to be idle, and only time spent in
			// that state counts.
			idleHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;

			var hat = transform.GetComponent<PlayerAvatar>().GetBone(AvatarSlot.hat);
			var t = new GameObject();
			t.name = "LookTarget";
			t.transform.parent = hat.transform;
			// Parented to the hat bone so the look target moves with the head, keeping the gaze
			// straight ahead.
			t.transform.localPosition = new Vector3(0, 3.5f, 7);

			transform.GetComponent<EyeFollower>().lookAt = t.transform;
		}

		private void Update() {
			if (timeIdled > waitBeforeNextAnimation) {
				timeIdled = 0f;
				int longAnimation = Animator.StringToHash(longIdleAnimations[UnityEngine.Random.Range(0, longIdleAnimations.Length)]);
				// Clearing the trigger first drops any trigger still pending before it is set
				// again.
				animator.ResetTrigger(longAnimation);
				animator.SetTrigger(longAnimation);
			}
			else if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == idleHash) {
				timeIdled += Time.deltaTime;
			}
		}

		public void PlayerMoved() {
			timeIdled = 0f;
		}
	}

}
