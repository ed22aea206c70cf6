/*
 * Keeps DistanceJoint2D components on this object that tie it to balloon rigidbodies, one joint
 * per balloon. AttachToBalloons rebuilds the set from every object tagged TAG_INGAME and reuses
 * joints by index; RemoveBalloon and DestroyJoints drop joints. Joints are disabled while Game's
 * PauseEvent reports a pause.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.balloongame {
  public class CharacterHangerHinge : MonoBehaviour {
    private List<Joint2D> joints;

    private void Awake() {
      joints = new List<Joint2D>();
      Game.Instance.PauseEvent += OnPause;
    }

    private void OnPause(bool value, PauseCause cause) {
      // Disabling the joints stops them pulling while the game is paused.
      for (int i = joints.Count - 1; i >= 0; i--) {
        joints[i].enabled = !value;
      }
    }

    private void OnDestroy() {
      // Unsubscribes only while Game still exists.
      if (!Game.Exited) {
        Game.Instance.PauseEvent -= OnPause;
      }
    }

    public void RemoveBalloon(GameObject balloon) {
      Rigidbody2D belongingBody = balloon.GetComponent<Rigidbody2D>();
      // Walks backwards so RemoveAt does not shift entries that are still to be visited.
      for (int i = joints.Count - 1; i >= 0; i--) {
        Joint2D joint = joints[i];
        if (joint.connectedBody == belongingBody) {
          joints.RemoveAt(i);
          Destroy(joint);
        }
      }
    }
    public void AttachToBalloons(float radius) {
      GameObject[] characters = GameObject.FindGameObjectsWithTag("TAG_INGAME");
      int originalJointsCnt = joints.Count;
      for (int i = 0, n = characters.Length; i < n; i++) {
        GameObject character = characters[i].gameObject;
        DistanceJoint2D jointToReuse = null;
        // Joints are reused by index; the cast holds because AttachBalloon only creates
        // DistanceJoint2D. Example: 3 joints and 2 tagged objects reuse joints 0 and 1, and joint
        // 2 is destroyed below.
        if (i < originalJointsCnt) {
          jointToReuse = (DistanceJoint2D)joints[i];
        }
        Joint2D joint = AttachBalloon(character, radius, jointToReuse);
        if (jointToReuse == null) {
          joints.Add(joint);
        }
      }

      // Now remove the remaining joints
      for (int i = originalJointsCnt - 1; i >= characters.Length; i--) {
        Destroy(joints[i]);
        joints.RemoveAt(i);
      }
    }

    public Joint2D AttachBalloon(GameObject balloon, float radius, DistanceJoint2D joint = null) {
      if (joint == null) {
        joint = gameObject.AddComponent<DistanceJoint2D>();
      }
      // The anchor sits radius units against the balloon's up direction, and the distance is the
      // centre distance minus radius. Example: a balloon 2 units away with radius 0.3 gives 1.7.
      Vector2 balloonAnchor = balloon.transform.InverseTransformVector(balloon.transform.up.normalized * -radius);
      joint.connectedBody = balloon.transform.GetComponent<Rigidbody2D>();
      joint.connectedAnchor = balloonAnchor;
      joint.distance = (balloon.transform.position - transform.position).magnitude - radius;

      joint.anchor = Vector2.zero;
      // Turned off so Unity keeps the computed distance.
      joint.autoConfigureDistance = false;
      return joint;
    }

    internal void DestroyJoints() {
      for (int i = joints.Count - 1; i >= 0; i--) {
        Destroy(joints[i]);
      }
      joints.Clear();
    }
  }
}
