/*
 * Fades mesh items by writing vertex colour alpha on each collected mesh and on a child TextMesh
 * named Text, always starting from full opacity. When the fade ends, the component disables
 * itself, which zeroes alpha, detaches the object from its parent and destroys it if requested.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles fading of MeshFilter-based items
/// </summary>
[System.Obsolete("Use Unity Sprites with items. And if you don't, you probably shouldn't fade them anyway")]
public class MeshItemFadeOut : ItemFadeOut
{
	/// <summary>
	/// Shared by all instances: four white entries sized for quad meshes, so their whole colour
	/// array can be replaced in one assignment.
	/// </summary>
	static Color[] colors;

	float origAlpha;
	static MeshItemFadeOut()
	{
		colors = new Color[4];
		for (int i = 0; i < colors.Length; ++i)
		{
			colors[i] = Color.white;
		}
	}
	
	private Mesh[] _meshes;

	private float timer;
	private float fadeTime;

	private TextMesh _textMesh;

	private float waitTime;

	private bool destroy;

	internal override void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true) {
		if (enabled)
			return;

		this.destroy = destroy;
		if (includeChildren) {
			// Reading MeshFilter.mesh gives each filter its own mesh instance, so these colour
			// writes leave the shared asset untouched.
			_meshes = GetComponentsInChildren<MeshFilter>().Select(x => x.mesh).ToArray();
		} else {
			_meshes = new[] {GetComponent<MeshFilter>().mesh};
		}
		origAlpha = 1f;

		Transform textTrans = transform.FindChild("Text");
		if (textTrans != null) {
			_textMesh = textTrans.GetComponent<TextMesh>();
		}
		waitTime = wait;
		fadeTime = time;
		timer = 0f;
		enabled = true;
	}

	void Update() {
		if (waitTime > 0) {
			waitTime -= Time.deltaTime;
			return;
		}

		timer += Time.deltaTime;
		if (timer >= fadeTime) {
			enabled = false;
			return;
		}
		float a = Mathf.Lerp(origAlpha, 0, timer / fadeTime);

		SetAlpha(a);
	}

	internal override void SetAlpha(float alpha) {
		// The cast truncates, so 0.5 becomes 127.
		byte byteAlpha = (byte) (alpha*255);
		for (int i = 0; i < colors.Length; ++i) {
			colors[i].a = alpha;
		}
		for (int i = 0; i < _meshes.Length; ++i) {
			// Four-vertex meshes get white RGB plus the alpha; other meshes keep their colours and
			// only have the byte alpha replaced.
			if (_meshes[i].vertexCount == colors.Length) {
				_meshes[i].colors = colors;
			} else {
				SetMeshAlpha(_meshes[i], byteAlpha);
			}
		}
		if (_textMesh != null)
		{
			Color c = _textMesh.color;
			c.a = alpha;
			_textMesh.color = c;
		}
	}

	void SetMeshAlpha(Mesh mesh, byte byteAlpha)
	{
		var meshColors = mesh.colors32;
		for (int j = 0; j < meshColors.Length; ++j)
		{
			meshColors[j].a = byteAlpha;
		}
		mesh.colors32 = meshColors;
	}

	void OnDisable() {
		SetAlpha(0);

		gameObject.transform.parent = null;

		if (destroy) {
			Destroy(gameObject);
		}
	}
}
