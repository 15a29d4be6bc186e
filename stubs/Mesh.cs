// Stand-in for the Unity engine (UnityEngine): Mesh and MeshFilter.
namespace UnityEngine {
	public class Mesh : Object {
		Vector3[] v = new Vector3[0], n = new Vector3[0];
		Vector2[] t = new Vector2[0];
		Color[] c = new Color[0];
		int[] tri = new int[0];
		internal Component owner;
		public Bounds bounds;
		public Vector3[] vertices {
			get => (Vector3[])v.Clone();
			set {
				v = (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}
		public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])t.Clone(); set => t = (Vector2[])value.Clone(); }
		public Color[] colors { get => (Color[])c.Clone(); set => c = (Color[])value.Clone(); }
		public int[] triangles {
			get => (int[])tri.Clone();
			set {
				foreach (int i in value) {
					if (i < 0 || i >= v.Length) {
						Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
						return;
					}
				}
				tri = (int[])value.Clone();
			}
		}
		public int vertexCount => v.Length;
		public void RecalculateBounds() {
			bounds = new Bounds(v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 p in v) bounds.Encapsulate(p);
		}
		public void RecalculateNormals() {
			Vector3[] r = new Vector3[v.Length];
			for (int i = 0; i + 2 < tri.Length; i += 3) {
				Vector3 f = Vector3.Cross(v[tri[i + 1]] - v[tri[i]], v[tri[i + 2]] - v[tri[i]]);
				r[tri[i]] += f;
				r[tri[i + 1]] += f;
				r[tri[i + 2]] += f;
			}
			for (int i = 0; i < r.Length; i++) r[i] = r[i].normalized;
			n = r;
		}
		/// <summary>
		/// Empty here; in Unity it only hints that the mesh will change often, which affects speed
		/// and not the mesh data.
		/// </summary>
		public void MarkDynamic() { }
		public void Clear(bool keepVertexLayout = true) {
			v = n = new Vector3[0];
			t = new Vector2[0];
			c = new Color[0];
			tri = new int[0];
			bounds = default;
		}
		protected internal override Object CloneObject() {
			Mesh m = (Mesh)base.CloneObject();
			m.owner = null;
			return m;
		}
	}

	public class MeshFilter : Component {
		[SerializeField] Mesh shared;
		public Mesh sharedMesh { get => shared; set => shared = value; }
		// Like Unity: the first read gives this filter its own copy (a new mesh when none is set).
		public Mesh mesh {
			get {
				if (shared == null) {
					shared = new Mesh { owner = this };
				} else if (!ReferenceEquals(shared.owner, this)) {
					Mesh m = Instantiate(shared);
					m.name = shared.name + " Instance";
					m.owner = this;
					shared = m;
				}
				return shared;
			}
			set {
				shared = value;
				if (value != null && value.owner == null) value.owner = this;
			}
		}
	}
}
