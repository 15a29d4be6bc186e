// Stand-in for the Unity engine (UnityEngine): Shader and Material (property values, tags, render queue).
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine {
	public class Shader : Object {
		/// <summary>
		/// Any name gives a new Shader here, even one no shader has; Unity's Shader.Find returns
		/// null when it finds none.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object {
		public Shader shader;
		public Vector2 mainTextureScale = Vector2.one, mainTextureOffset;
		Dictionary<string, object> props = new Dictionary<string, object>();
		Dictionary<string, string> tags = new Dictionary<string, string>();
		HashSet<string> keywords = new HashSet<string>();
		internal Renderer owner;
		int queue = -1;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			queue = source.queue;
			tags = new Dictionary<string, string>(source.tags);
			CopyPropertiesFromMaterial(source);
		}
		/// <summary>
		/// An unset queue reads 2000 here whatever the shader; Unity then gives the shader's own
		/// queue.
		/// </summary>
		public int renderQueue { get => queue < 0 ? 2000 : queue; set => queue = value; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		T Get<T>(string n) => props.TryGetValue(n, out object v) && v is T t ? t : default;
		/// <summary>
		/// True here only once a value has been set; Unity answers from the properties the shader
		/// declares.
		/// </summary>
		public bool HasProperty(string n) => props.ContainsKey(n);
		public void SetFloat(string n, float v) { props[n] = v; }
		public float GetFloat(string n) => Get<float>(n);
		public void SetInt(string n, int v) { props[n] = (float)v; }
		public int GetInt(string n) => (int)Get<float>(n);
		public void SetColor(string n, Color v) { props[n] = v; }
		public Color GetColor(string n) => Get<Color>(n);
		public void SetTexture(string n, Texture v) { props[n] = v; }
		public Texture GetTexture(string n) => Get<Texture>(n);
		public void SetOverrideTag(string tag, string value) { tags[tag] = value; }
		/// <summary>
		/// searchFallbacks is ignored and only override tags are seen; Unity also reads the
		/// shader's own tags.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => tags.TryGetValue(tag, out string v) ? v : defaultValue;
		public void EnableKeyword(string k) { keywords.Add(k); }
		public void DisableKeyword(string k) { keywords.Remove(k); }
		public void CopyPropertiesFromMaterial(Material m) {
			props = new Dictionary<string, object>(m.props);
			keywords = new HashSet<string>(m.keywords);
			mainTextureScale = m.mainTextureScale;
			mainTextureOffset = m.mainTextureOffset;
		}
		protected internal override Object CloneObject() {
			Material m = (Material)base.CloneObject();
			m.owner = null;
			m.tags = new Dictionary<string, string>(tags);
			m.CopyPropertiesFromMaterial(this);
			return m;
		}
		// {"shader":"Standard","color":{"r":1,"g":1,"b":1,"a":1},"floats":{"_BumpScale":1},"texture":"Textures/Spot","renderQueue":3000}
		internal static Material FromJson(string json, string name) {
			JsonElement e = JsonDocument.Parse(json).RootElement;
			Material m = new Material(Shader.Find(e.TryGetProperty("shader", out JsonElement s) ? s.GetString() : "Standard")) { name = name };
			if (e.TryGetProperty("color", out JsonElement c)) m.color = new Color(F(c, "r", 0), F(c, "g", 0), F(c, "b", 0), F(c, "a", 1));
			if (e.TryGetProperty("floats", out JsonElement f)) {
				foreach (JsonProperty p in f.EnumerateObject()) m.SetFloat(p.Name, p.Value.GetSingle());
			}
			if (e.TryGetProperty("texture", out JsonElement t)) m.mainTexture = Resources.Load<Texture2D>(t.GetString());
			if (e.TryGetProperty("renderQueue", out JsonElement q)) m.queue = q.GetInt32();
			return m;
		}
		static float F(JsonElement e, string k, float d) => e.TryGetProperty(k, out JsonElement v) ? v.GetSingle() : d;
	}
}
