using UnityEngine;

/// <summary>
/// A decoration riding on one vertex of the slime grid.
/// </summary>
public class ChildSlime {
	public GameObject go;
	public int v;
	public int xmax;
	public float scale;
	public float zdelta;
	public float zrotation;
	Vector3 baseScale;

	public ChildSlime(GameObject go, int v, int xmax, float scale, bool randomRotation, float zdelta, float zrotation) {
		this.go = go;
		this.v = v;
		this.xmax = xmax;
		this.scale = scale;
		this.zdelta = zdelta;
		this.zrotation = randomRotation ? zrotation + Random.Range(0f, 360f) : zrotation;
		baseScale = go.transform.localScale;
	}

	/// Places it on its vertex (local to SlimeChildren), turned as the row runs through its neighbours.
	public void Update(Vector3[] positions) {
		int x = v % xmax;
		Vector3 d = positions[x < xmax - 1 ? v + 1 : v] - positions[x > 0 ? v - 1 : v];
		Transform t = go.transform;
		t.localPosition = positions[v] + new Vector3(0, 0, zdelta);
		t.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg + zrotation);
		t.localScale = baseScale * scale;
	}

	public void Destroy() {
		Object.Destroy(go);
	}
}
