/*
 * Drives a deformable slime. Awake builds an xmax by ymax vertex grid, and Update moves each
 * vertex by a velocity that touching fingers push and a spring pulls back toward rest. Update then
 * writes the vertices to the mesh and to the decorations riding on them. ChangeSlime loads a
 * SlimeData, saved or built in, and copies its texture, colour, physics, decorations and audio
 * onto this component; InitSlimeAndSave writes the current values back through SlimeStorage and
 * adds them to the collection list. App state is a current and previous pair: FunShow resets both
 * and reloads the slime selected in PlayerPrefs, and the back key steps back through registered
 * finalizers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lean;

/// <summary>
/// The slime: a grid mesh with spring physics pressed and dragged by fingers, its look and
/// decorations, the saved collection and the app's state.
/// </summary>
public class Slimer : MonoBehaviour {

	/// <summary>
	/// Set in Awake; IsTouchingSlime and other callers read it, so they need Awake to have run.
	/// </summary>
	public static Slimer Instance;

	/// <summary>
	/// The slime loaded when the requested one is neither saved nor found in Resources.
	/// </summary>
	public const string DEFAULT_SLIME_NAME = "__default";
	public const string SELECTED_SLIME_KEY = "SelectedSlime";
	/// <summary>
	/// The side length of the readable copy ReadableCopy makes, whatever the source texture's size.
	/// </summary>
	public const int TEXTURE_SIZE = 512;
	// World units the grid spans, and the reach of a finger on it.
	public const float SIZE = 8f;
	/// <summary>
	/// Weight falls linearly from 1 at the finger to 0 at this distance; a vertex 0.75 away gets
	/// 0.5.
	/// </summary>
	public const float FINGER_RADIUS = 1.5f;

	public enum SlimeViewMode {
		FullScreen,
		CircleBowl,
		QuestBowl
	}

	/// <summary>
	/// Velocity of one vertex, indexed like newPos.
	/// </summary>
	public struct VecData {
		public Vector3 velocity;
	}

	// set by the scene
	public AudioSource audioSlimeStart;
	public AudioSource audioSlimeMove;
	public AudioSource audioSlimeStop;
	public AudioSource audioPour;
	public AudioSource audioDrip;
	public GameObject Bowl;
	public GameObject SlimeChildren;
	public GameObject MainUIPanel;
	public GameObject BusyPanel;

	// grid
	public int xmax = 24;
	/// <summary>
	/// BuildMesh sizes every grid array from xmax and ymax and runs only in Awake, so they must be
	/// set before then.
	/// </summary>
	public int ymax = 24;
	/// <summary>
	/// Half of xmax and ymax, rounded down, computed in BuildMesh.
	/// </summary>
	public int xmid;
	public int ymid;
	public Mesh mesh;
	/// <summary>
	/// restPos holds where each vertex settles, and newPos where it is now; newPos is written to
	/// the mesh every frame.
	/// </summary>
	public Vector3[] restPos;
	public Vector3[] newPos;
	public VecData[] vecData;

	// physics
	public float tightnessFactor = 1f;
	public float physicsSpeed = 0.5f;
	public float relativeMovementConstraint = 0.03f;
	public bool isFixedDuringSwipe;
	public float fingerPressStrength = 1f;
	public float refractionLevel = 1f;

	// look
	public string slimeName;
	public string slimeUUID = string.Empty;
	public string displayLabel = string.Empty;
	public Texture2D texture;
	/// <summary>
	/// Each pixel's HSV as loaded. Every recolour starts from these values, so colours applied one
	/// after another don't compound.
	/// </summary>
	public float[][] defaultHSVs;
	public float defaultTextureHue;
	public float defaultTextureSaturation;
	public float defaultTextureValue;
	/// <summary>
	/// Pixel buffer reused by each recolour before it is written back to the texture.
	/// </summary>
	public Color[] reusablePixels;
	/// <summary>
	/// The last colour applied; alpha 0 means none. InitSlimeAndSave saves it.
	/// </summary>
	public Color textureOverrideColor;

	// decorations
	public Material[] childMaterials;
	public int childCount;
	public float childScale = 1f;
	/// <summary>
	/// Decorations currently on the slime, each tied to one vertex.
	/// </summary>
	public List<ChildSlime> children = new List<ChildSlime>();

	// app
	public DateTime firstRunTime;
	public List<SlimeUI> slimes = new List<SlimeUI>();

	/// <summary>
	/// A one-step history: previousState is where the back key returns to.
	/// </summary>
	protected AppState appState = AppState.Fun;
	protected AppState previousState = AppState.Fun;
	/// <summary>
	/// Called in registration order by the back key; the first one to return true stops the loop.
	/// </summary>
	protected List<Func<bool>> finalizers = new List<Func<bool>>();
	/// <summary>
	/// Fingers already down when DisableFingers ran. They stay ignored until they are lifted or no
	/// longer listed.
	/// </summary>
	protected HashSet<LeanFinger> ignoredFingers = new HashSet<LeanFinger>();
	protected bool wasFingerActive;
	protected MeshRenderer rend;
	protected Material baseMaterial;
	/// <summary>
	/// The SlimeData last loaded; its texture path is reused on save.
	/// </summary>
	protected SlimeData current;
	protected SlimeCreator creator;
	/// <summary>
	/// One unit quad shared by all decorations, built on first use.
	/// </summary>
	protected Mesh childMesh;

	public int Credits {
		get {
			return IAPManager.Instance.GetCoins();
		}
	}

	public bool IsLongLock {
		get {
			// Reads the remote setting and falls back to false when it is absent.
			return RemoteSettings.GetBool("LongLock", false);
		}
	}

	public int ChildObjectCount {
		get {
			// Gives 0 when there are no materials, so CreateChild is never asked to pick from an
			// empty array.
			return childMaterials == null || childMaterials.Length == 0 ? 0 : childCount;
		}
	}

	public bool IsFingerActive {
		get {
			return LeanTouch.Fingers.Exists(IsActiveFinger);
		}
	}

	public static void AnalyticsEvent(string name, Dictionary<string, object> data) {
		UnityEngine.Analytics.Analytics.CustomEvent(name, data);
	}

	/// The finger's point, at the slime's depth, falls within the slime as the main camera sees it.
	public static bool IsTouchingSlime(LeanFinger finger) {
		// Projects the finger onto the slime's depth, measured along z from the main camera. Only
		// x and y are then checked against the renderer's world-space box.
		Vector3 p = finger.GetWorldPosition(Instance.transform.position.z - Camera.main.transform.position.z);
		Bounds b = Instance.rend.bounds;
		return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
	}

	/// <summary>
	/// Row-major index; with xmax 24, (3, 2) maps to 51.
	/// </summary>
	public int vi(int x, int y) {
		return y * xmax + x;
	}

	/// <summary>
	/// firstRunTime defaults to now when it is absent and is written straight back, so the first
	/// launch's time is kept from then on.
	/// </summary>
	void Awake() {
		Instance = this;
		rend = GetComponent<MeshRenderer>();
		baseMaterial = rend.sharedMaterial;
		creator = GetComponent<SlimeCreator>();
		BuildMesh();
		firstRunTime = GameUtils.GetPrefsDate("firstRunTime", DateTime.UtcNow);
		GameUtils.SetPrefsDate("firstRunTime", firstRunTime);
	}

	/// <summary>
	/// Collects the saved slimes, shows the home screen, then waits one frame before initializing
	/// the creator.
	/// </summary>
	IEnumerator Start() {
		foreach (SlimeData d in SlimeStorage.LoadAll()) {
			slimes.Add(new SlimeUI(d.name, d.uuid, true));
		}
		FunShow();
		// SlimeCreator.Start clones its buttons and destroys the templates at the end of this frame.
		yield return null;
		creator.OnInit();
		creator.OnInitApp();
	}

	/// <summary>
	/// Going to the background records the time and schedules notifications; returning cancels
	/// them.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if (paused) {
			GameUtils.SetPrefsDate("lastSessionTime", DateTime.UtcNow);
			creator.ScheduleNotifications();
		} else {
			creator.CancelNotifications();
		}
	}

	/// <summary>
	/// UVs run from 0 to 1, and positions are those UVs centred and scaled to SIZE; with xmax 24,
	/// x=23 gives u=1 and x=4. Each cell gets two triangles, so 24 by 24 yields 23*23*6 = 3174
	/// indices.
	/// </summary>
	void BuildMesh() {
		xmid = xmax / 2;
		ymid = ymax / 2;
		int n = xmax * ymax;
		restPos = new Vector3[n];
		newPos = new Vector3[n];
		vecData = new VecData[n];
		Vector2[] uv = new Vector2[n];
		for (int y = 0; y < ymax; y++) {
			for (int x = 0; x < xmax; x++) {
				int i = vi(x, y);
				uv[i] = new Vector2(x / (float)(xmax - 1), y / (float)(ymax - 1));
				restPos[i] = new Vector3((uv[i].x - 0.5f) * SIZE, (uv[i].y - 0.5f) * SIZE, 0);
				newPos[i] = restPos[i];
			}
		}
		int[] tris = new int[(xmax - 1) * (ymax - 1) * 6];
		int k = 0;
		for (int y = 0; y < ymax - 1; y++) {
			for (int x = 0; x < xmax - 1; x++) {
				int a = vi(x, y), b = vi(x + 1, y), c = vi(x, y + 1), d = vi(x + 1, y + 1);
				tris[k++] = a; tris[k++] = c; tris[k++] = b;
				tris[k++] = b; tris[k++] = c; tris[k++] = d;
			}
		}
		mesh = new Mesh();
		mesh.name = "Slime";
		// Marked dynamic because Update rewrites the vertices every frame.
		mesh.MarkDynamic();
		mesh.vertices = newPos;
		mesh.uv = uv;
		mesh.triangles = tris;
		mesh.RecalculateNormals();
		GetComponent<MeshFilter>().mesh = mesh;
	}

	bool IsActiveFinger(LeanFinger finger) {
		// A finger counts when it is down, not ignored, and over the slime.
		return !finger.Up && !ignoredFingers.Contains(finger) && IsTouchingSlime(finger);
	}

	/// The fingers down now are ignored until they are lifted.
	public void DisableFingers() {
		// Lets a touch that started on some other UI leave the slime unmoved until it is lifted.
		foreach (LeanFinger finger in LeanTouch.Fingers) {
			ignoredFingers.Add(finger);
		}
	}

	void Update() {
		// Drops fingers that were lifted or that LeanTouch no longer lists, so the set doesn't
		// keep growing.
		ignoredFingers.RemoveWhere(f => f.Up || !LeanTouch.Fingers.Contains(f));
		// step counts frames at 60 per second, capped at 3, times physicsSpeed. At 30 fps with
		// physicsSpeed 0.5 it is 2*0.5 = 1; a 0.1 s hitch counts as 3, not 6.
		float step = Mathf.Min(Time.deltaTime * 60f, 3f) * physicsSpeed;

		// fingers press the slime in and, unless it is fixed, drag the vertices near them
		bool active = false, moving = false;
		float dist = transform.position.z - Camera.main.transform.position.z;
		foreach (LeanFinger finger in LeanTouch.Fingers) {
			if (!IsActiveFinger(finger)) {
				continue;
			}
			active = true;
			// Converts to local space, so the scale SetViewMode applies is taken into account.
			Vector3 p = transform.InverseTransformPoint(finger.GetWorldPosition(dist));
			Vector3 delta = transform.InverseTransformVector(finger.GetDeltaWorldPosition(dist));
			delta.z = 0;
			// Any drag in the plane marks the slime as moving, which starts the move sound.
			moving |= delta.sqrMagnitude > 0;
			for (int i = 0; i < newPos.Length; i++) {
				Vector3 o = newPos[i] - p;
				o.z = 0;
				float w = 1f - o.magnitude / FINGER_RADIUS;
				if (w <= 0) {
					continue;
				}
				// Pressing adds z velocity whether or not the slime is fixed during swipes.
				vecData[i].velocity.z += fingerPressStrength * w * 0.02f * step;
				if (!isFixedDuringSwipe) {
					// A drag pushes in-plane velocity by 0.3 of the finger's local movement times
					// its weight.
					vecData[i].velocity += delta * (w * 0.3f);
				}
			}
		}

		// springs back to rest, held within relativeMovementConstraint of the slime's size
		float damping = Mathf.Pow(0.88f, step);
		// With the defaults 0.03 and 8, a vertex stays within 0.24 units of its rest position.
		float maxOffset = relativeMovementConstraint * SIZE;
		for (int i = 0; i < newPos.Length; i++) {
			// The spring pull is proportional to the offset from rest; a larger tightnessFactor
			// pulls back harder.
			Vector3 v = (vecData[i].velocity + (restPos[i] - newPos[i]) * (0.08f * tightnessFactor * step)) * damping;
			vecData[i].velocity = v;
			newPos[i] = GameUtils.V3RadialClamp(newPos[i] + v * step, restPos[i], maxOffset);
		}
		mesh.vertices = newPos;
		if (children != null) {
			foreach (ChildSlime child in children) {
				child.Update(newPos);
			}
		}
		// Writes to this renderer's own material each frame, so ChangeSlime's material swaps get
		// the current refraction.
		rend.material.SetFloat("_Refraction", refractionLevel);

		// Start plays on the first frame a finger is active, move restarts whenever it is idle
		// during a drag, and lifting the last finger stops move and plays stop.
		if (active && !wasFingerActive) {
			audioSlimeStart.Play();
		}
		if (active && moving && !audioSlimeMove.isPlaying) {
			audioSlimeMove.Play();
		}
		if (!active && wasFingerActive) {
			audioSlimeMove.Stop();
			audioSlimeStop.Play();
		}
		wasFingerActive = active;

		// back: the first activity that was running finalizes, and the app goes back a state
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Only the first finalizer that reports a running activity triggers the step back.
			foreach (Func<bool> finalize in finalizers) {
				if (finalize()) {
					RevertToPreviousState();
					break;
				}
			}
		}
	}

	// ---- app ----

	public AppState GetAppState() {
		return appState;
	}

	/// <summary>
	/// Setting the current state again is ignored, so previousState is not overwritten with it.
	/// </summary>
	public void SetAppState(AppState state) {
		if (state == appState) {
			return;
		}
		// Fun is the home screen: going there ends the activity before it, as FunShow clears the history.
		previousState = state == AppState.Fun ? AppState.Fun : appState;
		appState = state;
	}

	/// <summary>
	/// For example, from CreateSlime with Area before it, this goes to Area and records CreateSlime
	/// as previous. Reaching Fun reloads the home screen.
	/// </summary>
	public void RevertToPreviousState() {
		SetAppState(previousState);
		if (appState == AppState.Fun) {
			FunShow();
		}
	}

	/// The home screen: it also clears the state history.
	public void FunShow() {
		MainUIPanel.SetActive(true);
		// Sets both fields directly, so the history is cleared even when the app is already in
		// Fun.
		appState = previousState = AppState.Fun;
		SetViewMode(SlimeViewMode.FullScreen);
		EnableSlimeGraphics();
		ChangeToSavedSlime();
	}

	public void DisableMainUI() {
		MainUIPanel.SetActive(false);
	}

	/// <summary>
	/// With autoHide, the panel hides half a second later; otherwise BusyPanelHide must be called.
	/// </summary>
	public void BusyPanelShow(bool autoHide) {
		BusyPanel.SetActive(true);
		if (autoHide) {
			StartCoroutine(DelayedHideBusyPanelCR());
		}
	}

	public void BusyPanelHide() {
		BusyPanel.SetActive(false);
	}

	public IEnumerator DelayedHideBusyPanelCR() {
		yield return new WaitForSeconds(0.5f);
		BusyPanelHide();
	}

	/// <summary>
	/// The busy panel stays up. When ShowIfAvailable returns false, OnCreateAfterAd runs right
	/// away; otherwise it is passed on as the callback.
	/// </summary>
	public void OnCreateStart() {
		SetAppState(AppState.CreateSlime);
		BusyPanelShow(false);
		if (!AdManager.Instance.ShowIfAvailable(AdFlow.Create, creator.OnCreateAfterAd)) {
			creator.OnCreateAfterAd();
		}
	}

	/// The back key calls these until one returns true (an activity was running and is finalized).
	public void RegisterActivityFinalization(Func<bool> finalize) {
		finalizers.Add(finalize);
	}

	// ---- look ----

	public void ChangeSlime(string name) {
		// An unknown name falls back to the default slime.
		SlimeData d = SlimeStorage.GetSlimeData(name) ?? SlimeStorage.GetSlimeData(DEFAULT_SLIME_NAME);
		current = d;
		// a fresh base material drops what the activities put on it; a colour stir's overlay slot stays for the stir to remove
		Material[] materials = rend.materials;
		materials[0] = new Material(baseMaterial);
		rend.materials = materials;
		// Working on a readable copy lets GetPixels and SetPixels work whatever the source
		// texture's import settings.
		texture = ReadableCopy(SlimeStorage.LoadTexture(d));
		reusablePixels = texture.GetPixels();
		defaultHSVs = new float[reusablePixels.Length][];
		// The pixels' average colour gives the hue, saturation and value that ChangeSlimeColor
		// shifts away from.
		Color sum = new Color(0, 0, 0, 0);
		for (int t = 0; t < reusablePixels.Length; t++) {
			defaultHSVs[t] = GameUtils.GetColorHSV(reusablePixels[t]);
			sum += reusablePixels[t];
		}
		Color.RGBToHSV(sum / reusablePixels.Length, out defaultTextureHue, out defaultTextureSaturation, out defaultTextureValue);
		rend.material.mainTexture = texture;
		textureOverrideColor = d.color;
		// Only data saved with hasColor is recoloured; textureOverrideColor is set either way.
		if (d.hasColor) {
			ChangeSlimeColor(d.color);
		}

		tightnessFactor = d.tightnessFactor;
		physicsSpeed = d.physicsSpeed;
		relativeMovementConstraint = d.relativeMovementConstraint;
		isFixedDuringSwipe = d.isFixedDuringSwipe;
		fingerPressStrength = d.fingerPressStrength;
		refractionLevel = d.refractionLevel;

		// ApplyChildren sets the materials and count that CreateAllChildObjects then uses.
		d.ApplyChildren(this);
		CreateAllChildObjects();
		d.ApplyAudio(this);

		slimeName = d.name;
		slimeUUID = d.uuid ?? string.Empty;
		displayLabel = d.label ?? string.Empty;
	}

	static Texture2D ReadableCopy(Texture src) {
		// Blits into a temporary 512 by 512 render texture and reads it back, scaling any source
		// to that size. The previously active render texture is restored afterwards.
		RenderTexture rt = RenderTexture.GetTemporary(TEXTURE_SIZE, TEXTURE_SIZE);
		Graphics.Blit(src, rt);
		RenderTexture prev = RenderTexture.active;
		RenderTexture.active = rt;
		Texture2D tx = new Texture2D(TEXTURE_SIZE, TEXTURE_SIZE, TextureFormat.ARGB32, false);
		tx.ReadPixels(new Rect(0, 0, TEXTURE_SIZE, TEXTURE_SIZE), 0, 0);
		tx.Apply();
		RenderTexture.active = prev;
		RenderTexture.ReleaseTemporary(rt);
		tx.name = src.name;
		return tx;
	}

	/// Recolours the texture to c; a colour with alpha 0 (an element without a colour) changes nothing.
	public void ChangeSlimeColor(Color c) {
		if (c.a == 0) {
			return;
		}
		textureOverrideColor = c;
		float h, s, v;
		Color.RGBToHSV(c, out h, out s, out v);
		// Hue is set outright, while saturation and value move by the target's offset from the
		// texture's average. With an average saturation of 0.4 and a target of 0.7, every pixel
		// gains 0.3, clamped to 1.
		ChangeArrayHueSaturation(reusablePixels, h, s - defaultTextureSaturation, v - defaultTextureValue);
		texture.SetPixels(reusablePixels);
		texture.Apply();
	}

	public void ChangeArrayHueSaturation(Color[] pixels, float hue, float sat, float val) {
		for (int t = 0; t < pixels.Length; t++) {
			float[] hsv = defaultHSVs[t];
			// The hue wraps around: 0.9 - 0.1 + 0.3 = 1.1 becomes 0.1.
			pixels[t] = Color.HSVToRGB(Mathf.Repeat(hsv[0] - defaultTextureHue + hue, 1f), Mathf.Clamp01(hsv[1] + sat), Mathf.Clamp01(hsv[2] + val));
		}
	}

	public void SetViewMode(SlimeViewMode mode) {
		// Full screen uses scale 1, the circle bowl 0.75 and the quest bowl 0.6; z is left at 1.
		float s = mode == SlimeViewMode.FullScreen ? 1f : (mode == SlimeViewMode.CircleBowl ? 0.75f : 0.6f);
		transform.localScale = new Vector3(s, s, 1f);
	}

	public Texture2D RenderSlimeIcon() {
		// A 256 by 256 capture of what the main camera shows.
		return GameUtils.RenderToTexture(Camera.main, 256, 256);
	}

	public void EnableSlimeGraphics() {
		rend.enabled = true;
		SlimeChildren.SetActive(true);
	}

	public void DisableSlimeGraphics() {
		rend.enabled = false;
		SlimeChildren.SetActive(false);
	}

	// ---- decorations ----

	/// Destroys the children, then makes ChildObjectCount new ones spread over `frames` steps.
	public IEnumerator CreateChildObjects(int frames) {
		if (children != null) {
			foreach (ChildSlime child in children) {
				child.Destroy();
			}
		}
		children = new List<ChildSlime>();
		frames = Mathf.Max(1, frames);
		int n = ChildObjectCount;
		for (int f = 1; f <= frames; f++) {
			while (children.Count < n * f / frames) {
				children.Add(CreateChild());
			}
			yield return null;
		}
	}

	/// <summary>
	/// Drains the enumerator at once, so every decoration is made in this call without a coroutine.
	/// </summary>
	public void CreateAllChildObjects() {
		IEnumerator it = CreateChildObjects(1);
		while (it.MoveNext()) {
		}
	}

	ChildSlime CreateChild() {
		if (childMesh == null) {
			childMesh = new Mesh();
			childMesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
			childMesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			childMesh.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
		}
		GameObject go = new GameObject("Child" + children.Count);
		go.transform.SetParent(SlimeChildren.transform, false);
		go.AddComponent<MeshFilter>().sharedMesh = childMesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = childMaterials[UnityEngine.Random.Range(0, childMaterials.Length)];
		// Random.Range with ints excludes its maximum, so vertices come from 3 through xmax-4 and
		// keep clear of the edges.
		int v = vi(UnityEngine.Random.Range(3, xmax - 3), UnityEngine.Random.Range(3, ymax - 3));
		float scale = childScale * UnityEngine.Random.Range(0.08f, 0.12f);
		// Each later decoration sits 0.002 further along -z, so no two share a depth.
		ChildSlime child = new ChildSlime(go, v, xmax, scale, true, -0.05f - 0.002f * children.Count, 0);
		child.Update(newPos);
		return child;
	}

	// ---- collection ----

	/// Saves the current slime under slimername + a unique part and adds it to the collection.
	/// Decorations are always copied into the saved data (a file holds no references), so
	/// deepCopyDecorations changes nothing here.
	public void InitSlimeAndSave(bool ignoreEmptyDecorations, bool deepCopyDecorations, bool savePropertiesOnly, string slimername) {
		// An empty UUID is generated once and then reused, so repeated saves of one slime share
		// it.
		if (string.IsNullOrEmpty(slimeUUID)) {
			slimeUUID = Guid.NewGuid().ToString();
		}
		long unique = DateTime.UtcNow.Ticks;
		// The name is slimername plus the current tick count, raised until no saved file has it.
		while (SlimeStorage.IsSaved(slimername + unique)) {
			unique++;
		}
		SlimeData d = new SlimeData();
		d.name = slimername + unique;
		d.uuid = slimeUUID;
		d.label = displayLabel;
		d.texture = current == null ? string.Empty : current.texture;
		// a saved PNG already holds the colour
		d.color = textureOverrideColor;
		// Only a save without a PNG needs the colour reapplied when it is loaded.
		d.hasColor = savePropertiesOnly && textureOverrideColor.a > 0;
		d.tightnessFactor = tightnessFactor;
		d.physicsSpeed = physicsSpeed;
		d.relativeMovementConstraint = relativeMovementConstraint;
		d.isFixedDuringSwipe = isFixedDuringSwipe;
		d.fingerPressStrength = fingerPressStrength;
		d.refractionLevel = refractionLevel;
		// Decorations are saved when there are materials, and either there is a count or empty
		// decorations are not being ignored.
		if (childMaterials != null && childMaterials.Length > 0 && (childCount > 0 || !ignoreEmptyDecorations)) {
			d.childTextures = new string[childMaterials.Length];
			d.childColors = new Color[childMaterials.Length];
			for (int i = 0; i < childMaterials.Length; i++) {
				Texture t = childMaterials[i].mainTexture;
				// Stored as "Textures/" plus the texture's name, the Resources path ApplyChildren
				// loads it from.
				d.childTextures[i] = t == null ? string.Empty : "Textures/" + t.name;
				d.childColors[i] = childMaterials[i].color;
			}
			d.childCount = childCount;
			d.childScale = childScale;
		}
		d.audioStart = audioSlimeStart.clip == null ? string.Empty : audioSlimeStart.clip.name;
		d.audioMove = audioSlimeMove.clip == null ? string.Empty : audioSlimeMove.clip.name;
		d.audioStop = audioSlimeStop.clip == null ? string.Empty : audioSlimeStop.clip.name;
		// One pitch is saved for all three sounds, taken from the move source.
		d.audioPitch = audioSlimeMove.pitch;
		// Saves the material's texture as a PNG unless only properties are saved. A texture that
		// isn't a Texture2D gives null, and then no PNG is written. The new name is not stored as
		// the selected slime.
		SlimeStorage.Save(d, savePropertiesOnly ? null : rend.material.mainTexture as Texture2D);
		slimes.Add(new SlimeUI(d.name, d.uuid, true));
		slimeName = d.name;
	}

	public bool SlimeUuidExists(string uuid) {
		return GetSlimeUIFromUuid(uuid) != null;
	}

	public SlimeUI GetSlimeUIFromUuid(string uuid) {
		// Returns the first match; several saves can share a UUID.
		return slimes.Find(s => s.uuid == uuid);
	}

	public void DeleteSlime(SlimeUI ui) {
		SlimeStorage.Delete(ui.name);
		slimes.Remove(ui);
	}

	/// Selects a slime from the collection and shows it on the home screen.
	public void OnChangeSlime(string name) {
		// The selection is stored before FunShow, which reloads it through ChangeToSavedSlime.
		PlayerPrefs.SetString(SELECTED_SLIME_KEY, name);
		FunShow();
	}

	public void ChangeToSavedSlime() {
		ChangeSlime(PlayerPrefs.GetString(SELECTED_SLIME_KEY, DEFAULT_SLIME_NAME));
	}
}
