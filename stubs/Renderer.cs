// Stand-in for the Unity engine (UnityEngine): Renderer and MeshRenderer (per-renderer material instances, bounds).
namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		public int sortingOrder;
		[SerializeField] Material[] mats = new Material[0];
		public Material sharedMaterial {
			get => mats.Length > 0 ? mats[0] : null;
			set {
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
			}
		}
		public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
		public Material material { get => mats.Length > 0 ? Own(0) : null; set => sharedMaterial = value; }
		public Material[] materials {
			get {
				for (int i = 0; i < mats.Length; i++) Own(i);
				return sharedMaterials;
			}
			set => sharedMaterials = value;
		}
		// Unity gives a renderer its own copy of a material the first time the script asks for it.
		Material Own(int i) {
			Material m = mats[i];
			if (m != null && !ReferenceEquals(m.owner, this)) {
				mats[i] = Instantiate(m);
				mats[i].name = m.name + " (Instance)";
				mats[i].owner = this;
			}
			return mats[i];
		}
		public Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds mb = f.sharedMesh.bounds, b = new Bounds(transform.TransformPoint(mb.center), Vector3.zero);
				for (int i = 0; i < 8; i++) {
					b.Encapsulate(transform.TransformPoint(mb.center + Vector3.Scale(mb.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
				}
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer {
	}
}
