/*
 * Draws an IMGUI debug overlay. It shows an FPS readout refreshed once a second, a Show button,
 * and a scrollable list of the active scene's root objects and their direct children, where
 * clicking a row's box or name flips that object's active state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectDisableTester : MonoBehaviour {

	Vector2 scrollPosition;
	bool ShowTree = true;
	GameObject[] toplevel;
	float p;
    private float scale = 3f;
	private float fps;
	private float timer;

	void OnEnable() {
		FindRoots();
	}

	void FindRoots() {
		toplevel = SceneManager.GetActiveScene().GetRootGameObjects();
	}

	void Update() {

	}

	void OnGUI() {
		GUI.Label(new Rect(Screen.width-70, 0, 70, 50), "" + (fps));

		timer -= Time.deltaTime;
		if (timer < 0) {
			timer = 1f;

			fps = 1/Time.smoothDeltaTime;

			if (ShowTree) {
				FindRoots();
			}
		}

		if (GUI.Button(new Rect(0, 0, 50 * scale, 20 * scale), "Show")){
			ShowTree = !ShowTree;
		}

		if (ShowTree) {
            GUI.skin.verticalScrollbarThumb.fixedWidth = Screen.width / 20;
            GUI.skin.verticalScrollbar.fixedWidth = Screen.width / 20;
			// The content height uses p from the previous frame, since p is reset and recounted
			// just below.
			scrollPosition = GUI.BeginScrollView(new Rect(0,20 * scale, 300 * scale, Screen.height - 20 * scale), scrollPosition, new Rect(0,0,500 * scale,p * scale));

			p = 0;
			foreach (GameObject g in toplevel) {
				render(g.transform, 0);
			}

			GUI.EndScrollView();
		}
	}

	void render(Transform t, int depth) {
		if (GUI.Button(new Rect(depth * 15 * scale, p * scale, 15 * scale, 15 * scale), t.gameObject.activeInHierarchy ? "X" : " ") || 
			GUI.Button(new Rect((depth * 15 + 15) * scale, p * scale, 200 * scale, 15 * scale), t.name)) {
			// An object hidden only by an inactive parent reads as off, so clicking it turns its
			// own flag on.
			t.gameObject.SetActive(!t.gameObject.activeInHierarchy);
		}
		p += 15;
		if (depth < 1) {
			foreach (Transform child in t) {
				render(child, depth + 1);
			}
		}
	}
}
