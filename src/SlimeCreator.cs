/*
 * Runs the slime-creation flow as a chain of steps. The player picks a base and stirs it, then
 * picks a color and stirs it (or, for the greenscreen base, picks a photo instead), then picks a
 * decoration and its colors and stirs, then enters a label and saves. Each stir coroutine saves
 * the Slimer physics and audio values it overrides, restores them in its finally block, and then
 * opens the next panel. Time-locked elements are measured against slimer.firstRunTime and kept in
 * UnavailableElements, which Update refreshes every frame for badges, countdown panels and
 * scheduled local notifications. Awake must run before OnInitApp and Start, because both use the
 * panels that Awake looks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Lean;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Analytics;
using Tastybits.NativeGallery;
using DeadMosquito.AndroidGoodies;

/// <summary>
/// Sits on the same GameObject as Slimer and a MeshRenderer, and the GetComponent calls below rely
/// on that.
/// </summary>
public class SlimeCreator : MonoBehaviour
{

	/// <summary>
	/// Every coroutine loop checks IsActive, so setting the state to Inactive makes a stir that is
	/// still running stop at its next frame.
	/// </summary>
	protected State state = State.Inactive;
	public bool IsActive { get => state != State.Inactive; }

	protected Slimer slimer;
	protected GameObject canvas;

	protected GameObject MainPanel;
	protected GameObject CreateLabelPanel;
	protected GameObject ElementUnavailablePanel;
	protected GameObject ElementDisabledPanel;
	protected GameObject QuestLockPanel;
	protected GameObject StirExamplePanel;
	protected GameObject GreenScreenOnboardPanel;

	/// <summary>
	/// These two selections are set by OnCreateChildren and OnChangeChildColor and then read by
	/// OnCreateChildColorDone.
	/// </summary>
	private CreateElementData selectedDecoElement = null;
	private CreateColorData selectedDecoColor = null;
	/// <summary>
	/// The chosen proto, color and child name exist only for the CreateDone and CreateCancel
	/// analytics events.
	/// </summary>
	protected string createProto;
	protected Color createColor;
	protected string createChild;

	protected Text ProtoNewTimerText;
	protected SliderEaser StirSlider;

	/// <summary>
	/// Seconds spent in the current state. SetState resets it and reports the old value in
	/// CreateStateChange.
	/// </summary>
	protected float timer = 0;
	/// <summary>
	/// Set when a proto is stirred. It decides whether the decoration's physics speed is blended in
	/// with weight 0.7 or 0.3.
	/// </summary>
	protected bool allowCreateChildOverride = false;
	protected bool createChildOverrideSound = false;

	/// <summary>
	/// Holds one entry per time-locked button, built by InitCreateElementDatas.
	/// CurrentUnavailableElement is the entry whose lock popup is open.
	/// </summary>
	private List<UnavailableElementData> UnavailableElements;
	private UnavailableElementData CurrentUnavailableElement;

	/// <summary>
	/// The values are listed in the order the flow moves through them.
	/// </summary>
	protected enum State
	{
		Inactive,
		ProtoSelect,
		ProtoStir,
		GreenSelect,
		ColorSelect,
		ColorStir,
		ChildrenSelect,
		ChildrenStir,
		LabelSelect,
	}

	public void OnInit()
	{
		// Copies the value stored under NewProtoIsUsed into GetNewIsUsedKey("proto", 1), which is
		// "NewProtoIsUsed01". It writes 0 when the old key is missing, and it overwrites the new
		// key on every call.
		PlayerPrefs.SetInt(GetNewIsUsedKey("proto", 1), PlayerPrefs.GetInt("NewProtoIsUsed", 0));
	}

	public void OnInitApp()
	{
		// Each call appends to UnavailableElements, first for the proto buttons and then for the
		// decoration buttons. MainPanel must already be set by Awake.
		this.InitCreateElementDatas(
			GameUtils.FindDeepChild(GameUtils.FindDeepChild(this.MainPanel, "ProtosScrollRect"), "ProtoButtons").transform,
			"proto");
		this.InitCreateElementDatas(
			GameUtils.FindDeepChild(GameUtils.FindDeepChild(this.MainPanel, "ChildrenScrollRect"), "DecoButtons").transform,
			"child");
	}

	/// <summary>
	/// Looks up every panel by name under the Canvas and hides the popups. SliderEaser is added at
	/// runtime, so the scene does not need to carry it. SetState(Inactive) matches the initial
	/// value, so no analytics event is sent.
	/// </summary>
	public void Awake()
	{
		slimer = GetComponent<Slimer>();
		canvas = GameObject.Find("Canvas");
		MainPanel = GameUtils.FindDeepChild(canvas, "CreatePanel").gameObject;
		MainPanel.SetActive(false);
		CreateLabelPanel = GameUtils.FindDeepChild(MainPanel, "CreateLabelPanel");
		ElementUnavailablePanel = GameUtils.FindDeepChild(canvas, "ElementUnavailablePanel").gameObject;
		ElementUnavailablePanel.SetActive(false);
		ElementDisabledPanel = GameUtils.FindDeepChild(canvas, "ElementDisabledPanel").gameObject;
		ElementDisabledPanel.SetActive(false);
		QuestLockPanel = GameUtils.FindDeepChild(canvas, "QuestLockPanel").gameObject;
		QuestLockPanel.SetActive(false);
		ProtoNewTimerText = GameUtils.FindDeepChild(ElementUnavailablePanel, "ProtoNewTimer").GetComponent<Text>();
		StirExamplePanel = GameUtils.FindDeepChild(MainPanel, "StirExamplePanel").gameObject;
		StirSlider = GameUtils.FindDeepChild(MainPanel, "StirSlider").AddComponent<SliderEaser>();
		GreenScreenOnboardPanel = GameUtils.FindDeepChild(canvas, "GreenScreenOnboardPanel").gameObject;
		GreenScreenOnboardPanel.SetActive(false);

		UnavailableElements = new List<UnavailableElementData>();

		SetState(State.Inactive);
	}

	public void Start()
	{
		// Gives Slimer a callback that ends a running creation and reports whether one was
		// running.
		this.slimer.RegisterActivityFinalization(this.OnCreateFinalize);
		// Each populate call clones a template button once per data entry. DuplicateDecoPreviews
		// must run last, because it clones the preview children that later code looks up by name.
		this.PopulateProtoButtons();
		this.PopulateProtoColorButtons();
		this.PopulateDecoButtons();
		this.PopulateDecoColorButtons();
		this.DuplicateDecoPreviews();
	}

	/// <summary>
	/// Starts a fresh creation. It clears the earlier picks and label, restores the default slime,
	/// and shows only the proto panel. Because the previous state is Inactive, SetState sends no
	/// state-change event here.
	/// </summary>
	public void OnCreateAfterAd()
	{
		slimer.DisableMainUI();
		SetState(State.ProtoSelect);
		slimer.displayLabel = string.Empty;
		createProto = string.Empty;
		createColor = Color.clear;
		createChild = string.Empty;

		MainPanel.SetActive(true);
		MainPanel.GetComponent<CanvasGroup>().interactable = true;

		slimer.Bowl.SetActive(true);
		slimer.EnableSlimeGraphics();
		slimer.ChangeSlime(Slimer.DEFAULT_SLIME_NAME);
		// The frame rate is capped at 30 while creating. Nothing in this class restores it.
		Application.targetFrameRate = 30;

		GameUtils.FindDeepChild(MainPanel, "CreateProtoPanel").SetActive(true);
		GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "CreateCancelPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "CreateLabelPanel").SetActive(false);
		GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelOkButton").SetActive(false);
		GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelSkipButton").SetActive(true);
		GameUtils.FindDeepChild(MainPanel, "CreateDonePanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "LabelInput").GetComponent<InputField>().text = string.Empty;
		GameUtils.FindDeepChild(MainPanel, "DisplayText").GetComponent<Text>().text = string.Empty;

		// Badges are refreshed on every start because PlayerPrefs and quest progress may have
		// changed since the last creation.
		NewElementsInit();
		this.InitLockedByQuest();
		InitStirPanel(false);

		// The slime is parked at z = 40 until the pour animation moves it to z = 6.5 and then down
		// to 0.
		transform.position = new Vector3(0, 0, 40);
		slimer.SetViewMode(Slimer.SlimeViewMode.CircleBowl);

		Slimer.AnalyticsEvent("CreateStart", new Dictionary<string, object>() { { "credits", slimer.Credits } });

		StartCoroutine(slimer.DelayedHideBusyPanelCR());

		AppTimer.Instance.Start(TimerSection.createTime);
	}

	public void OnCreateProtoNoOverride(string slimename)
	{
		// Every call throws. Proto selection goes only through OnCreateProto with a button.
		throw new ArgumentException("Unsupported: OnCreateProtoNoOverride");
	}

	/// <summary>
	/// A quest lock opens its popup. A time lock opens its popup when SetUnavailableElement returns
	/// false. Otherwise the New badge is cleared and a 10 second stir begins.
	/// </summary>
	public void OnCreateProto(CreateElementButton button)
	{
		CreateElementData ce = button.createElementData;
		if (ce.IsLockedByQuest)
		{
			this.ShowQuestLock(ce, true);
			return;
		}
		if (ce.lockMinutes > 0 && !this.SetUnavailableElement(ce, "proto"))
		{
			return;
		}
		this.NewElementHide(button);

		this.allowCreateChildOverride = true;
		SetState(State.ProtoStir);
		StartCoroutine(CreateProtoWithAnimation(ce, 10f));
	}

	/// <summary>
	/// Runs a 2 second pour and then three stirring phases of duration / 3 seconds each, about 3.33
	/// s for 10. The phases only advance while a finger is on the slime. The slider shows total /
	/// duration, so after 5 s of stirring it reads 0.5.
	/// </summary>
	private IEnumerator CreateProtoWithAnimation(CreateElementData ce, float duration)
	{
		GameUtils.FindDeepChild(MainPanel, "CreateProtoPanel").SetActive(false);

		// Waits one frame after hiding the panel before swapping the slime.
		yield return null;
		slimer.ChangeSlime(ce.elementName);
		// The greenscreen base keeps its own texture, and the photo tint is applied later by
		// SetGreenscreen.
		if (ce.elementName != "__greenscreen")
		{
			slimer.ChangeSlimeColor(ce.color);
		}
		createProto = ce.elementName;
		// Renderer.material returns this renderer's own material instance, so changing _BumpScale
		// does not affect other renderers.
		var material = GetComponent<MeshRenderer>().material;
		var prevMC = slimer.relativeMovementConstraint;
		var prevFD = slimer.isFixedDuringSwipe;
		var prevPS = slimer.physicsSpeed;
		var prevRL = slimer.refractionLevel;
		var prevAP = slimer.audioSlimeMove.pitch;
		var pitch = slimer.audioSlimeMove.pitch * 0.8f;
		var prevTF = slimer.tightnessFactor;
		var prevNV = material.GetFloat("_BumpScale");
		var pos = Vector3.zero;
		try
		{
			StirSlider.Set(0, false);
			StirExamplePanel.SetActive(true);
			// The normal map starts flat at zero and is brought back in steps: 70 % in phase 2 and
			// full strength in phase 3.
			var startNormalValue = prevNV * 0;
			material.SetFloat("_BumpScale", startNormalValue);
			slimer.audioSlimeMove.pitch = pitch;
			var startPos = pos + new Vector3(0, 0, 6.5f);
			var PART_DURATION = duration / 3;
			slimer.relativeMovementConstraint = 0.06f;
			slimer.isFixedDuringSwipe = false;
			slimer.physicsSpeed = 1;
			slimer.refractionLevel = 1.2f;
			slimer.tightnessFactor = 1f;
			// partFill is 75 % of the way from z = 6.5 to 0, which is z = 1.625. Phase 2 moves to
			// the midpoint with pos (0.8125) and phase 3 moves to 0.
			var partFill = Vector3.Lerp(startPos, pos, 0.75f);

			// Waits up to two frames, skipping any wait once the flow is cancelled.
			if (IsActive) yield return null;
			if (IsActive) yield return null;
			var d = 0.0f;
			slimer.audioPour.Play();

			// The pour uses a square-root ease, so at d = 0.5 the slime has covered sqrt(0.25) =
			// half of its path.
			while (d < 2.0f)
			{
				if (!IsActive) break;
				d += Time.deltaTime;
				// Holding left Shift in the editor jumps each phase forward by 5 s.
				if (GameUtils.isEditorLeftShift) d += 5f;
				transform.position = Vector3.Lerp(startPos, partFill, Mathf.Pow(d / 2.0f, 0.5f));

				yield return null;
			}

			InitStirPanel(true, "TextProto");
			var total = 0.0f;

			// Phase 1 only counts time while the finger is on the slime. The example hint is
			// hidden once the player starts stirring.
			d = 0.0f;
			while (d < PART_DURATION)
			{
				if (!IsActive) break;
				if (slimer.IsFingerActive)
				{
					d += Time.deltaTime;
					total += Time.deltaTime;
					StirExamplePanel.SetActive(false);
				}
				if (GameUtils.isEditorLeftShift) d += 5f;
				StirSlider.Set(total / duration, true);
				yield return null;
			}

			d = 0.0f;
			// Phase 2 eases refraction from 1.2 back to its previous value and raises the pitch
			// halfway back.
			while (d < PART_DURATION)
			{
				if (!IsActive) break;
				if (slimer.IsFingerActive)
				{
					d += Time.deltaTime;
					total += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift) d += 5f;
				slimer.refractionLevel = Mathf.Lerp(1.2f, prevRL, d / PART_DURATION);
				transform.position = Vector3.Lerp(partFill, (pos + partFill) / 2, GameUtils.EaseSigmoid(d / PART_DURATION, 10f, 0.5f));
				slimer.audioSlimeMove.pitch = Mathf.Lerp(pitch, prevAP, (d / PART_DURATION) / 2);
				material.SetFloat("_BumpScale", Mathf.Lerp(startNormalValue, prevNV * 0.7f, d / PART_DURATION));
				StirSlider.Set(total / duration, true);
				yield return null;
			}

			// Snaps to the exact saved values in case the loop broke out early.
			material.SetFloat("_BumpScale", prevNV);
			slimer.refractionLevel = prevRL;

			d = 0.0f;
			// Phase 3 eases physics speed from 1 to at least 0.38, eases tightness back, and
			// raises the pitch the rest of the way.
			while (d < PART_DURATION)
			{
				if (!IsActive) break;
				if (slimer.IsFingerActive)
				{
					d += Time.deltaTime;
					total += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift) d += 5f;
				slimer.physicsSpeed = Mathf.Lerp(1, Mathf.Max(prevPS, 0.38f), d / PART_DURATION);
				slimer.audioSlimeMove.pitch = Mathf.Lerp(pitch, prevAP, 0.5f + (d / PART_DURATION) / 2);
				slimer.tightnessFactor = Mathf.Lerp(1, prevTF, d / PART_DURATION);
				material.SetFloat("_BumpScale", Mathf.Lerp(prevNV * 0.7f, prevNV, d / PART_DURATION));
				transform.position = Vector3.Lerp((pos + partFill) / 2, pos, GameUtils.EaseSigmoid(d / PART_DURATION, 10f, 0.5f));
				StirSlider.Set(total / duration, true);
				yield return null;
			}
		}
		finally
		{
			// Runs whether the phases finish or break out because IsActive went false, so the
			// saved Slimer values are always restored.
			slimer.relativeMovementConstraint = prevMC;
			slimer.isFixedDuringSwipe = prevFD;
			slimer.physicsSpeed = prevPS;
			slimer.refractionLevel = prevRL;
			slimer.tightnessFactor = prevTF;
			slimer.audioSlimeMove.pitch = prevAP;
			transform.position = pos;
			material.SetFloat("_BumpScale", prevNV);
			InitStirPanel(false);
			this.slimer.DisableFingers();

			// A normal proto moves on to color selection. The greenscreen opens the photo step,
			// but only if the flow was not cancelled.
			if (ce.elementName != "__greenscreen")
			{
				SetState(State.ColorSelect);
				GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(true);
			}
			else
			{
				if (IsActive)
				{
					OnCreateGreenscreen();
				}
			}
		}
	}

	/// <summary>
	/// The onboarding panel is shown only until the GreenScreen pref is set by OnGreenscreenLoad.
	/// </summary>
	private void OnCreateGreenscreen()
	{
		if (PlayerPrefs.GetInt("GreenScreen", 0) == 0)
		{
			this.GreenScreenOnboardPanel.SetActive(true);
		}
		else
		{
			this.OnGreenscreenLoad();
		}
	}

	/// <summary>
	/// Marks the onboarding as seen, then picks a gallery image on mobile or a file dialog
	/// elsewhere. Videos are never allowed here.
	/// </summary>
	public void OnGreenscreenLoad()
	{
		PlayerPrefs.SetInt("GreenScreen", 1);
		SetState(State.GreenSelect);
		GreenScreenOnboardPanel.SetActive(false);

		if (Application.isMobilePlatform)
		{
			LoadMobileImage(false);
		}
		else
		{
			LoadDebugImage(false);
		}
	}

	public void OnGreenscreenCancel()
	{
		GreenScreenOnboardPanel.SetActive(false);
		slimer.OnCreateStart();
	}

	/// <summary>
	/// Returns without any callback when there is no gallery controller. In that case the flow
	/// stays in GreenSelect.
	/// </summary>
	void LoadMobileImage(bool isVideo)
	{
		NativeGalleryController ngc = NativeGalleryController.instance;
		if (ngc == null) return;
		ngc.isVideoAllowed = isVideo;

		NativeGalleryController.OpenGallery((tex, videoWWW, orientation) =>
		{
			this.SetGreenscreen(tex);
		});
	}

	/// <summary>
	/// An empty path cancels the whole creation, because SetGreenscreen(null) calls
	/// OnCreateCancelConfirm.
	/// </summary>
	void LoadDebugImage(bool isVideo)
	{
		// Debug fallback: load from drive
		var path = DebugFileDialog.OpenDialog(isVideo ? DebugFileDialog.OpenDialogType.Video : DebugFileDialog.OpenDialogType.Image);
		if (path == string.Empty)
		{
			SetGreenscreen(null);
			return;
		}

		var www = new WWW("file://" + path);
		WWWUtil.Wait(
			www,
			(WWW w, bool www_ok) =>
			{
				Debug.Log(
					string.Format(
						"Finished loading: {0}, size={1}, ok={2}",
						w.url,
						w.bytesDownloaded,
						www_ok));

				if (www_ok)
				{
					if (w.texture == null)
					{
						SetGreenscreen(null);
					}
					else
					{
						SetGreenscreen(www.texture);
					}
				}
				else
				{
					SetGreenscreen(null);
				}
			}
		);
	}

	/// <summary>
	/// A null texture cancels the creation. Otherwise the image is cropped and scaled to the
	/// current main texture's size, so pixels line up index by index with the Slimer arrays.
	/// </summary>
	void SetGreenscreen(Texture2D texture)
	{
		if (texture == null)
		{
			OnCreateCancelConfirm();
			return;
		}

		var mr = GetComponent<MeshRenderer>();

		texture = TextureScaler.CropAndScale(texture, mr.material.mainTexture.width, mr.material.mainTexture.height);
		texture.wrapMode = TextureWrapMode.Clamp;

		// The "__user" name marks this texture as user-supplied.
		texture.name = "__user";
		var pixels = texture.GetPixels();
		var shsvs = slimer.defaultHSVs;
		var texHue = slimer.defaultTextureHue;
		var fpixels = slimer.reusablePixels;
		// Blends each pixel 50/50 with slimer.reusablePixels. For example, red (1,0,0) over blue
		// (0,0,1) gives (0.5,0,0.5). defaultHSVs and reusablePixels are read with the same index,
		// so both need at least as many entries as the texture.
		for (var t = 0; t < pixels.Length; ++t)
		{
			float h, s, v;
			Color.RGBToHSV(pixels[t], out h, out s, out v);
			h = (shsvs[t][0] - texHue + h) % 1;
			pixels[t] = (fpixels[t] + pixels[t]) / 2;
		}
		texture.SetPixels(pixels);
		texture.Apply();

		mr.material.mainTexture = texture;

		// The greenscreen skips the color step and goes straight to the decoration panel.
		GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(true);
	}

	/// <summary>
	/// "None" keeps the texture's current color. Any other choice starts a 10 second color stir.
	/// </summary>
	public void OnCreateColor(CreateElementButton button)
	{
		if (button.createColorData.colorName == "None")
		{
			StartCoroutine(CreateColorNoneCR());
		}
		else
		{
			createColor = button.createColorData.mainColor;
			SetState(State.ColorStir);
			StartCoroutine(CreateColorWithAnimation(createColor, 10f));
		}
	}

	/// <summary>
	/// Records the texture's current color so the analytics event has a value, then waits 0.5 s
	/// before showing decorations.
	/// </summary>
	private IEnumerator CreateColorNoneCR()
	{
		GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(false);

		createColor = slimer.textureOverrideColor;
		SetState(State.ChildrenSelect);

		var endTime = Time.time + 0.5f;
		while (Time.time < endTime)
		{
			if (!IsActive) break;
			if (GameUtils.isEditorLeftShift) break;
			yield return null;
		}
		GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(true);

	}

	/// <summary>
	/// Reveals the new color with a temporary spot material that grows and fades. The first half
	/// lasts duration / 2 = 5 s and its time also advances slowly without stirring. The second half
	/// only advances while stirring.
	/// </summary>
	private IEnumerator CreateColorWithAnimation(Color newColor, float duration)
	{
		var prevMC = slimer.relativeMovementConstraint;
		var prevPS = slimer.physicsSpeed;
		var prevFD = slimer.isFixedDuringSwipe;

		try
		{
			StirSlider.Set(0, false);
			GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(false);
			StirExamplePanel.SetActive(true);

			Renderer rend = this.GetComponent<Renderer>();
			Texture2D tx = (Texture2D)rend.material.mainTexture;
			// ChangeSlimeColor is applied and read back to capture the final pixels. The old
			// pixels are then written back, so the new color appears only when the spot is nearly
			// opaque.
			Color[] pixelsBefore = tx.GetPixels();
			slimer.ChangeSlimeColor(newColor);
			Color[] pixelsAfter = tx.GetPixels();

			tx.SetPixels(pixelsBefore);
			tx.Apply();

			if (IsActive) yield return null;

			// Only a single material is supported. The finally block still moves on to decoration
			// selection.
			if (rend.materials.Length > 1)
			{
				Debug.LogWarning("Expected material count is 1");
				yield break;
			}
			// The array gets one extra slot at the end, which holds the temporary spot material.
			var materials = new Material[rend.materials.Length + 1];
			for (int i = 0; i < rend.materials.Length; ++i)
			{
				materials[i] = rend.materials[i];
			}

			slimer.relativeMovementConstraint = 0.06f;
			slimer.isFixedDuringSwipe = false;
			slimer.physicsSpeed = Mathf.Max(prevPS, 0.38f);

			var MAX_ALPHA = 0.6f;
			var colormat = Instantiate<Material>(Resources.Load<Material>("Materials/Spot"));
			var hsv = GameUtils.GetColorHSV(newColor);
			// Strengthens the tint, with saturation ×1.7 and value (v − 0.2) × 2. For example, v =
			// 0.6 becomes 0.8.
			colormat.color = Color.HSVToRGB(hsv[0], hsv[1] * 1.7f, (hsv[2] - 0.2f) * 2);
			colormat.SetFloat("_AlphaFactor", MAX_ALPHA);
			materials[materials.Length - 1] = colormat;
			rend.materials = materials;

			var PART_DURATION = duration / 2;
			var d = 0.0f;
			// Gives the center vertex a small upward push so the drop looks like it lands.
			slimer.vecData[slimer.vi(slimer.xmid, slimer.ymid)].velocity += new Vector3(0, 0, 0.2f);
			slimer.audioDrip.transform.SetWorldPosVals(transform.position.x, transform.position.y);
			slimer.audioDrip.Play();
			// Shrinks the spot texture scale from 20 to 4 over 1 s. The 0.04 power makes most of
			// this happen at once: at d = 0.01 the scale is already about 6.7. The offset (1 −
			// scale)/2 keeps the spot centered; scale 4 gives −1.5.
			while (d < 1.0f)
			{
				if (!IsActive) break;
				var scale = Mathf.Lerp(20f, 4f, Mathf.Pow(d / 1f, 0.04f));
				colormat.mainTextureScale = new Vector2(scale, scale);
				var offset = (1f - scale) * 0.5f;
				colormat.mainTextureOffset = new Vector2(offset, offset);
				yield return null;
				d += Time.deltaTime;
				if (GameUtils.isEditorLeftShift) d += 5f;
			}

			InitStirPanel(true, "TextColor");
			var total = 0.0f;

			d = 0.0f;
			// Without a finger, time runs at 5 % speed. Opacity rises from 0.6 to 0.95 only in the
			// last quarter: with PART_DURATION 5, d0 goes from 0 at 3.75 s to 1 at 5 s.
			while (d < PART_DURATION)
			{
				if (!IsActive) break;
				if (slimer.IsFingerActive)
				{
					total += Time.deltaTime;
					d += Time.deltaTime;
					StirExamplePanel.SetActive(false);
				}
				else
				{
					total += Time.deltaTime * 0.05f;
					d += Time.deltaTime * 0.05f;
				}
				if (GameUtils.isEditorLeftShift) d += 5f;

				var scale = Mathf.Lerp(4f, 0.6f, GameUtils.EaseSigmoid(d / PART_DURATION, 3f, -1f));
				colormat.mainTextureScale = new Vector2(scale, scale);
				var offset = (1f - scale) * 0.5f;
				colormat.mainTextureOffset = new Vector2(offset, offset);

				var d0 = Mathf.Clamp01(((d - PART_DURATION * 0.75f) / (PART_DURATION * 0.25f)));
				colormat.SetFloat("_AlphaFactor", Mathf.Lerp(MAX_ALPHA, 0.95f, d0));

				StirSlider.Set(total / duration, true);
				yield return null;
			}

			// The real pixels are swapped in while the spot covers the slime.
			tx.SetPixels(pixelsAfter);
			tx.Apply();

			d = 0.0f;
			// The second half fades the spot from 0.95 to 0 and only advances while stirring.
			while (d < PART_DURATION)
			{
				if (!IsActive) break;
				if (slimer.IsFingerActive)
				{
					total += Time.deltaTime;
					d += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift) d += 5f;

				colormat.SetFloat("_AlphaFactor", Mathf.Lerp(0.95f, 0.0f, GameUtils.EaseSigmoid(d / PART_DURATION, 8f, 0.3f)));
				StirSlider.Set(total / duration, true);
				yield return null;
			}

			// Drops the last slot, which is the spot, and destroys its material instance.
			materials = new Material[rend.materials.Length - 1];
			for (int i = 0; i < materials.Length; ++i)
			{
				materials[i] = rend.materials[i];
			}
			rend.materials = materials;
			Destroy(colormat);
		}
		finally
		{
			// Always moves on to ChildrenSelect, even after a break. It clears selectedDecoElement
			// so that a later pick starts fresh.
			slimer.relativeMovementConstraint = prevMC;
			slimer.isFixedDuringSwipe = prevFD;
			slimer.physicsSpeed = prevPS;
			InitStirPanel(false);
			SetState(State.ChildrenSelect);
			selectedDecoElement = null;
			GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(true);
			this.slimer.DisableFingers();
		}
	}

	/// <summary>
	/// Stores the pick before the lock checks, so a locked pick still replaces selectedDecoElement.
	/// A "None" label, or child data that produces no materials, skips the color panel and goes
	/// straight to OnCreateChildColorDone with no color chosen.
	/// </summary>
	public void OnCreateChildren(CreateElementButton button)
	{
		selectedDecoElement = button.createElementData;
		if (selectedDecoElement.IsLockedByQuest)
		{
			this.ShowQuestLock(selectedDecoElement, false);
			return;
		}
		if (selectedDecoElement.lockMinutes > 0 && !this.SetUnavailableElement(selectedDecoElement, "child"))
		{
			return;
		}
		this.NewElementHide(button);

		var childrenColorPanel = GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel");
		selectedDecoColor = null;
		createChild = selectedDecoElement.elementName;
		if (selectedDecoElement.buttonLabel == "None")
		{
			createChild = string.Empty;
		}
		createChildOverrideSound = selectedDecoElement.childOverrideSound;

		if (createChild == string.Empty)
		{
			slimer.childMaterials = null;
			slimer.childCount = 0;
			OnCreateChildColorDone();
			return;
		}

		var slimeData = SlimeStorage.GetSlimeData(createChild);
		slimeData.ApplyChildren(slimer);

		if (slimer.childMaterials == null || slimer.childMaterials.Length == 0)
		{
			OnCreateChildColorDone();
			return;
		}

		// Single-color elements hide the color list and show the no-choice title.
		GameUtils.FindDeepChild(childrenColorPanel, "ChildColorScollRect").SetActive(!selectedDecoElement.childSingleColor);
		GameUtils.FindDeepChild(childrenColorPanel, "TitleChoose").SetActive(!selectedDecoElement.childSingleColor);
		GameUtils.FindDeepChild(childrenColorPanel, "TitleNoChoose").SetActive(selectedDecoElement.childSingleColor);

		var preview = GameUtils.FindDeepChild(childrenColorPanel, "Preview");
		var templateButton = GameUtils.FindDeepChild(childrenColorPanel, "CreateDecoColorButton-Default").GetComponent<CreateElementButton>();
		// Fills preview slots D0–D2 from up to three child materials, with empty slots set to
		// clear. The colors are written with alpha 0 so that ChangeChildColorGrad fades them in.
		for (var i = 0; i < 3; ++i)
		{
			var color = Color.clear;
			Texture texture = null;
			if (slimer.childMaterials.Length > i)
			{
				var m = slimer.childMaterials[i];
				color = m.color;
				texture = m.mainTexture;
				color.a = 1;
				if (selectedDecoElement.childAutoColor)
				{
					color = Color.white;
				}
			}
			templateButton.createColorData.colors[i] = color;

			var colorn = color;
			colorn.a = 0;

			// DuplicateDecoPreviews nested a copy with the same name inside each slot, so the list
			// holds both. Only the outer one has a child, and only it is scaled: childScale 3.5
			// gives Lerp(0.4, 1, 0.5) = 0.7. Lerp clamps, so scales above 6 stay at 1.
			var transList = GameUtils.FindDeepChildren(preview.transform, "D" + i);
			foreach (var t in transList)
			{
				if (t.childCount > 0) t.localScale = Vector3.one * Mathf.Lerp(0.4f, 1f, (slimer.childScale - 1) / 5);

				var ri = t.GetComponent<RawImage>();
				ri.texture = texture;
				ri.color = colorn;
				ri.gameObject.SetActive(texture != null);
			}
		}
		// The template button becomes the default choice and is selected at once below.
		templateButton.SetColorData(templateButton.createColorData);

		childrenColorPanel.SetActive(true);
		OnChangeChildColor(templateButton);
	}

	/// <summary>
	/// Shows the Selector only on the pressed button. Every sibling must have a child named
	/// Selector, because t.Find would otherwise return null.
	/// </summary>
	public void OnChangeChildColor(CreateElementButton colorButton)
	{
		GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel").GetComponent<AudioSource>().Play();

		foreach (Transform t in colorButton.transform.parent)
		{
			t.Find("Selector").gameObject.SetActive(t.gameObject == colorButton.gameObject);
		}

		selectedDecoColor = colorButton.createColorData;
		StartCoroutine(ChangeChildColorGrad());
	}

	/// <summary>
	/// Over 0.5 s, blends each preview's current color toward the choice by t = (elapsed / 0.5)².
	/// Because each frame lerps from the color it already has, the change speeds up toward the end.
	/// </summary>
	private IEnumerator ChangeChildColorGrad()
	{
		var CreateChildrenColorPanel = GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel");
		var Preview = GameUtils.FindDeepChild(CreateChildrenColorPanel, "Preview");

		List<Transform>[] elemLists = new List<Transform>[3];
		for (var i = 0; i < 3; ++i)
		{
			elemLists[i] = GameUtils.FindDeepChildren(Preview.transform, "D" + i);
		}

		float startTime = Time.time;
		float duration = 0.5f;
		do
		{
			yield return null;
			float t = Mathf.Pow((Time.time - startTime) / duration, 2);
			for (var i = 0; i < 3; ++i)
			{
				foreach (Transform e in elemLists[i])
				{
					e.GetComponent<RawImage>().color = Color.Lerp(e.GetComponent<RawImage>().color, selectedDecoColor.colors[i], t);
				}
			}

		} while (Time.time - startTime < duration);

	}

	/// <summary>
	/// Copies up to three chosen colors onto the child materials and keeps each material's own
	/// alpha. Auto-coloring is used only when the element supports it and the default color was
	/// kept.
	/// </summary>
	public void OnCreateChildColorDone()
	{
		SetState(State.ChildrenStir);
		var autoColor = false;
		if (selectedDecoColor != null)
		{
			autoColor = selectedDecoElement.childAutoColor && selectedDecoColor.defaultColor;
			if (!selectedDecoColor.defaultColor && slimer.childMaterials != null)
			{
				for (var i = 0; i < 3; ++i)
				{
					if (slimer.childMaterials.Length <= i) break;
					var c = selectedDecoColor.colors[i];
					c.a = slimer.childMaterials[i].color.a;
					slimer.childMaterials[i].color = c;
				}
			}
		}
		// The decoration is spread over 300 creation frames.
		StartCoroutine(CreateChildObjectsWithAnimation(createChild, 300, autoColor, createChildOverrideSound));
	}

	/// <summary>
	/// When auto-coloring, the child data is applied to slimer again before the hue shift below.
	/// </summary>
	private IEnumerator CreateChildObjectsWithAnimation(string childname, int frames, bool autoColor, bool overrideSound)
	{
		GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel").SetActive(false);

		if (childname != string.Empty)
		{
			yield return null;
			var sdata = SlimeStorage.GetSlimeData(childname);
			if (autoColor) sdata.ApplyChildren(slimer);

			// The blend can only lower physics speed. With current 1 and target 0.5, weight 0.7
			// gives 0.65 and weight 0.3 gives 0.85. A target above the current speed leaves it
			// unchanged.
			if (sdata.childCount > 0)
			{
				if (this.allowCreateChildOverride)
				{
					if (overrideSound)
					{
						sdata.ApplyAudio(slimer);
					}
					slimer.physicsSpeed = Mathf.Min(
						slimer.physicsSpeed,
						Mathf.Lerp(slimer.physicsSpeed, sdata.physicsSpeed, 0.7f));
				}
				else
				{
					slimer.physicsSpeed = Mathf.Min(
						slimer.physicsSpeed,
						Mathf.Lerp(slimer.physicsSpeed, sdata.physicsSpeed, 0.3f));
				}
			}

		}

		// The random pitch change is not part of what the finally block restores, so it lasts
		// after this step.
		var pitchFactor = UnityEngine.Random.Range(0.8f, 1.2f);
		slimer.audioSlimeMove.pitch *= pitchFactor;
		slimer.audioSlimeStart.pitch *= pitchFactor;
		slimer.audioSlimeStop.pitch *= pitchFactor;

		var prevMC = slimer.relativeMovementConstraint;
		var prevFD = slimer.isFixedDuringSwipe;
		var prevPS = slimer.physicsSpeed;
		var prevFP = slimer.fingerPressStrength;
		try
		{
			StirSlider.Set(0, false);
			InitStirPanel(true, "TextChildren");
			StirExamplePanel.SetActive(true);

			if (autoColor)
			{
				// Rotates every child hue so the first child's hue lands on the slime's hue and
				// the gaps between them are kept. For example, children at 0.1 and 0.3 with a
				// slime hue of 0.6 become 0.6 and 0.8. S and V move by 2x − 1, so a slime S of
				// 0.75 adds 0.5.
				float firstHue = 0;

				var newHSV = GameUtils.GetColorHSV(slimer.textureOverrideColor);
				Debug.Log(">>>>>>> new H: " + newHSV[0] + ", S: " + newHSV[1] + ", V: " + newHSV[2]);

				for (var i = 0; i < slimer.childMaterials.Length; ++i)
				{
					var m = slimer.childMaterials[i];
					var childHSV = GameUtils.GetColorHSV(m.color);
					if (i == 0)
					{
						firstHue = childHSV[0];
					}

					Debug.Log(">>>>>>> child H before: " + childHSV[0] + ", S: " + childHSV[1] + ", V: " + childHSV[2]);
					childHSV[0] = Mathf.Repeat(childHSV[0] - firstHue + newHSV[0], 1f);
					childHSV[1] = Mathf.Clamp01(childHSV[1] + (newHSV[1] * 2f - 1f));
					childHSV[2] = Mathf.Clamp01(childHSV[2] + (newHSV[2] * 2f - 1f));
					Debug.Log(">>>>>>> child H after : " + childHSV[0] + ", S: " + childHSV[1] + ", V: " + childHSV[2]);

					var c = Color.HSVToRGB(childHSV[0], childHSV[1], childHSV[2]);
					c.a = m.color.a;
					m.color = c;
				}
			}

			// During the stir, movement is tightly constrained and finger pressure is turned off.
			slimer.relativeMovementConstraint = 0.01f;
			slimer.fingerPressStrength = 0;
			slimer.physicsSpeed = Mathf.Max(prevPS, 0.38f);
			slimer.isFixedDuringSwipe = false;

			// Each MoveNext advances child creation by one frame. The loop ends when it returns
			// false or when there are no children to make.
			var enumerator = slimer.CreateChildObjects(frames);

			var lastAudioTime = 0f;
			var curChildCount = 0;
			while (true)
			{
				if (slimer.childCount == 0) break;

				// Waits for a stir. As soon as a touch lands on the slime, it steps frames / 40 +
				// 1 times at once; with 300 that is 8 steps.
				while (!slimer.IsFingerActive)
				{
					if (GameUtils.isEditorLeftShift || (!IsActive))
						break;

					// Improve performance when the first touches are scrolling effects 
					var isFingerDown = false;
					foreach (var finger in LeanTouch.Fingers)
					{
						if (finger.Down && Slimer.IsTouchingSlime(finger))
						{
							isFingerDown = true;
							break;
						}
					}

					// Create a few frames
					if (isFingerDown)
					{
						var step = frames / 40;
						for (var i = 0; i <= step; ++i)
						{
							if (!IsActive)
								break;
							enumerator.MoveNext();
						}
						break;
					}
					else
					{
						// Wait for Stir action
						yield return null;
					}
				}

				// Animate single frame
				if (!enumerator.MoveNext()) break;
				{   // Add a bit of movement for a new item created
					StirExamplePanel.SetActive(false);
					// A new child is detected by growth in the count. It gets an upward push, and
					// the drip sound plays at most about once every 1.2 s.
					if (slimer.children != null && slimer.children.Count > curChildCount)
					{
						var newChildSlime = slimer.children[slimer.children.Count - 1];
						if (!slimer.audioDrip.isPlaying
							&& (Time.time - lastAudioTime) > 1.2f)
						{
							var pos = newChildSlime.go.transform.position;
							slimer.audioDrip.transform.SetWorldPosVals(pos.x, pos.y);
							slimer.audioDrip.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
							slimer.audioDrip.Play();
							lastAudioTime = Time.time;
						}

						slimer.vecData[newChildSlime.v].velocity += new Vector3(0, 0, 0.2f);
						curChildCount = slimer.children.Count;
					}
				}

				if (slimer.children == null || slimer.ChildObjectCount == 0)
					StirSlider.Set(0, false);
				else
					StirSlider.Set(slimer.children.Count / (float)slimer.ChildObjectCount, true);

				// Holding Shift in the editor skips the waits, so the remaining frames run in one
				// go.
				if (!GameUtils.isEditorLeftShift && IsActive)
					yield return null;
			}

		}
		finally
		{
			// Whether or not creation finished, it moves to the label step and shows the rendered
			// slime icon in both image slots.
			slimer.relativeMovementConstraint = prevMC;
			slimer.isFixedDuringSwipe = prevFD;
			slimer.physicsSpeed = prevPS;
			slimer.fingerPressStrength = prevFP;
			InitStirPanel(false);
			SetState(State.LabelSelect);
			var slimeTexture = slimer.RenderSlimeIcon();
			GameUtils.FindDeepChild(CreateLabelPanel, "SlimeImage").GetComponent<RawImage>().texture = slimeTexture;
			GameUtils.FindDeepChild(MainPanel, "DoneSlimeImage").GetComponent<RawImage>().texture = slimeTexture;
			CreateLabelPanel.SetActive(true);
			slimer.displayLabel = string.Empty;
			this.slimer.DisableFingers();
		}
	}

	/// <summary>
	/// Clears the preview text. OK or Skip is shown depending on whether the trimmed input is
	/// empty.
	/// </summary>
	public void OnChangeLabelText(string label)
	{
		GameUtils.FindDeepChild(MainPanel, "DisplayText").GetComponent<Text>().text = string.Empty;
		GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelOkButton").SetActive(!string.IsNullOrEmpty(label.Trim()));
		GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelSkipButton").SetActive(string.IsNullOrEmpty(label.Trim()));
	}

	/// <summary>
	/// Stores the trimmed label and displays it through NBidi, which reorders text for
	/// right-to-left scripts.
	/// </summary>
	public void OnChangeCreateLabel(string label)
	{
		label = label.Trim();
		slimer.displayLabel = label;
		GameUtils.FindDeepChild(MainPanel, "DisplayText").GetComponent<Text>().text = NBidi.NBidi.LogicalToVisual(label);
	}

	/// <summary>
	/// The label background is shown only for a non-empty label.
	/// </summary>
	public void OnCreateLabelComplete()
	{
		GameUtils.FindDeepChild(MainPanel, "LabelText").GetComponent<Text>().text = NBidi.NBidi.LogicalToVisual(slimer.displayLabel.Trim());
		GameUtils.FindDeepChild(MainPanel, "LabelBackground").SetActive(!string.IsNullOrEmpty(slimer.displayLabel.Trim()));
		GameUtils.FindDeepChild(MainPanel, "CreateLabelPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "CreateDonePanel").SetActive(true);
	}

	/// <summary>
	/// Only opens the confirmation. OnCreateCancelConfirm does the work.
	/// </summary>
	public void OnCreateCancel()
	{
		GameUtils.FindDeepChild(MainPanel, "CreateCancelPanel").SetActive(true);
	}

	public void OnCreateCancelConfirm()
	{
		// The coroutine starts first and runs up to its first yield, so the CreateCancel event
		// records the state before it becomes Inactive. ReverseState runs at the end.
		StartCoroutine(CreateFinalizeCR(ReverseState));
		SetState(State.Inactive);
	}

	public void ReverseState()
	{
		this.slimer.RevertToPreviousState();
	}

	/// <summary>
	/// Returns false and does nothing when no creation is running.
	/// </summary>
	public bool OnCreateFinalize()
	{
		if (!IsActive)
		{
			return false;
		}

		// Same order as in OnCreateCancelConfirm: the analytics event sees the live state before it is
		// set to Inactive.
		StartCoroutine(CreateFinalizeCR());
		SetState(State.Inactive);
		return true;
	}


	public void OnCreateDone()
	{
		SetState(State.Inactive);
		// Saves the result with deep-copied decorations. State goes Inactive first, so a running
		// coroutine stops at its next check.
		slimer.InitSlimeAndSave(ignoreEmptyDecorations: true, deepCopyDecorations: true, savePropertiesOnly: false, slimername: string.Empty);
		MainPanel.SetActive(false);
		slimer.Bowl.SetActive(false);

		// ToHtmlStringRGB gives six hex digits, so Color.red is logged as "FF0000".
		Slimer.AnalyticsEvent("CreateDone", new Dictionary<string, object>()
		{
			{ "proto", createProto },
			{ "color", ColorUtility.ToHtmlStringRGB(createColor) },
			{ "child", createChild },
			{ "hasLabel", !string.IsNullOrEmpty(slimer.displayLabel) },
			{ "label", slimer.displayLabel },
		});
		slimer.SetViewMode(Slimer.SlimeViewMode.FullScreen);

		slimer.OnChangeSlime(slimer.slimeName);
	}

	/// <summary>
	/// Sends CreateCancel for both cancel and finalize. If the app is still in CreateSlime, it
	/// hides the graphics and waits three frames before hiding the panels. It then cancels the ad
	/// flow and runs the callback.
	/// </summary>
	private IEnumerator CreateFinalizeCR(Action callback = null)
	{
		Slimer.AnalyticsEvent("CreateCancel", new Dictionary<string, object>()
			{
				{ "state", state.ToString() },
				{ "proto", createProto },
				{ "color", ColorUtility.ToHtmlStringRGB(createColor) },
				{ "child", createChild },
				{ "hasLabel", !string.IsNullOrEmpty(slimer.displayLabel) },
				{ "label", slimer.displayLabel },
			});

		this.GreenScreenOnboardPanel.SetActive(false);
		transform.position = Vector3.zero;
		MainPanel.GetComponent<CanvasGroup>().interactable = false;
		if (slimer.GetAppState() == AppState.CreateSlime)
		{
			slimer.DisableSlimeGraphics();
			yield return null;
			yield return null;
			yield return null;
		}

		SetState(State.Inactive);
		MainPanel.SetActive(false);
		slimer.Bowl.SetActive(false);
		AdManager.Instance.Cancel(AdFlow.Create);

		if (callback != null)
			callback();
	}

	/// <summary>
	/// The NewElementOld.&lt;name&gt; pref keeps the badge hidden in later sessions. Buttons
	/// without a badge are skipped.
	/// </summary>
	private void NewElementHide(CreateElementButton button)
	{
		PlayerPrefs.SetInt("NewElementOld." + button.createElementData.elementName, 1);
		var badge = GameUtils.FindDeepChild(button.gameObject, "NewBadge");
		if (badge != null)
		{
			badge.SetActive(false);
		}
	}

	/// <summary>
	/// The badge shows when the element has never been used and it is either marked new without a
	/// quest lock, or it has just been unlocked by a quest. UpdateNewElementData may later override
	/// the badge for time-locked buttons.
	/// </summary>
	private void NewElementsInit()
	{
		var buttons = GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform);
		foreach (var button in buttons)
		{
			var newBadge = GameUtils.FindDeepChild(button.gameObject, "NewBadge");
			if (newBadge != null)
			{
				newBadge.SetActive(
						(
							(button.createElementData.showNewBannerUntilUsed && !button.createElementData.IsLockedByQuest)
							|| button.createElementData.IsUnlockedByQuest
						)
						&& PlayerPrefs.GetInt("NewElementOld." + button.createElementData.elementName, 0) == 0);
			}
		}
	}

	/// <summary>
	/// Shows the stir panel with only the title whose object name matches. When isActive is false
	/// the whole panel is hidden.
	/// </summary>
	private void InitStirPanel(bool isActive, string titleObjName = "")
	{
		var stirSlimePanel = GameUtils.FindDeepChild(MainPanel, "StirSlimePanel");

		stirSlimePanel.SetActive(isActive);

		var titles = GameUtils.FindDeepChild(stirSlimePanel.transform, "Titles");
		foreach (Transform t in titles)
		{
			t.gameObject.SetActive(t.name == titleObjName);
		}
	}

	protected void InitLockedByQuest()
	{
		foreach (var cb in GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform))
		{
			// The LockedByQuest badge matches the element's current quest lock. Buttons without
			// the badge are skipped.
			var lockedByQuestBadge = GameUtils.FindDeepChild(cb.gameObject, "LockedByQuest");
			Debug.Log(cb.name);
			if (lockedByQuestBadge != null)
			{
				lockedByQuestBadge.SetActive(cb.createElementData.IsLockedByQuest);
			}
		}
	}

	/// <summary>
	/// In long-lock mode, lock times come from position and only the last 8 children are locked.
	/// With 20 children, indexes 0–11 get 0, index 12 gets 60 min, 13 gets 1440, and 19 gets 7 ×
	/// 1440. Children without a button still count toward the index.
	/// </summary>
	private void InitCreateElementDatas(Transform elementParent, string typeName)
	{
		int childBottomIdx = elementParent.childCount - 8;

		var idx = 0;
		foreach (Transform child in elementParent)
		{
			var badge = GameUtils.FindDeepChild(child.gameObject, "UnavailableBadge");
			if (badge != null)
			{
				badge.SetActive(false);
			}
			var btn = child.GetComponent<CreateElementButton>();
			var ce = btn == null ? null : btn.createElementData;
			if (ce != null)
			{
				if (this.slimer.IsLongLock)
				{
					if (idx < childBottomIdx)
					{
						ce.lockMinutes = 0;
					}
					else if (idx == childBottomIdx)
					{
						ce.lockMinutes = 60;
					}
					else
					{
						ce.lockMinutes = 24 * 60 * (idx - childBottomIdx);
					}
				}
				if (ce.lockMinutes > 0)
				{
					UnavailableElements.Add(CreateUnavailableElementData(btn, typeName));
				}
			}
			idx++;
		}
	}

	/// <summary>
	/// Replaces earlier notifications. Each id is lockMinutes + 1000, so a proto and a decoration
	/// with the same lock share one notification; 1440 gives id 2440. Unlocks less than 4 hours
	/// away are skipped. Returns how many notifications were scheduled.
	/// </summary>
	public int ScheduleNotifications()
	{
		CancelNotifications();
		Dictionary<int, bool> notifications = new Dictionary<int, bool>();

		if (UnavailableElements != null)
		{
			DateTime currentTime = DateTime.UtcNow;
			foreach (var e in UnavailableElements)
			{
				int hash = e.lockMinutes + 1000;
				if (notifications.ContainsKey(hash)) continue;

				DateTime availableTime = this.slimer.firstRunTime.AddMinutes(e.lockMinutes);
				var hoursLeft = (availableTime - currentTime).TotalHours;
				if (hoursLeft < 4)
				{
					continue;
				}
				// The remaining hours are added to local time, while the remaining time itself is
				// measured in UTC.
				DateTime notifyTime = DateTime.Now.AddHours(hoursLeft);

				notifications[hash] = true;

				var localTitle = "Super Slime Simulator";
				var localMessage = "New DIY slime and decoration unlocked!";
				var localEmojiMessage = "🎁 " + localMessage;

				// The emoji prefix is used only on Android SDK 24 or higher.
				bool addEmoji = AGDeviceInfo.SDK_INT >= 24;
					

				if (!addEmoji)
				{
					// Android version < 7 , no emoji
					localEmojiMessage = localMessage;
				}

				Debug.Log("Scheduling local notification: " + notifyTime + "(delta hours: " + (notifyTime - DateTime.Now).TotalHours + ") - " + localEmojiMessage);

				AGLocalNotifications.ShowNotification(
					hash,
					notifyTime,
					localTitle,
					localEmojiMessage,
					Color.black,
					true, // recur
					true, // sound
					true, // vibrate
					"app_icon");


				Slimer.AnalyticsEvent("LocalNotif",
					new Dictionary<string, object>() { { "lockminutes", e.lockMinutes } });
			}
		}

		// The ids are stored comma-joined so CancelNotifications can cancel them on the next run.
		var ids = string.Join(",", notifications.Keys.Select(x => x.ToString()).ToArray());
		PlayerPrefs.SetString("notifyIds", ids);

		return notifications.Count();
	}

	public void CancelNotifications()
	{
		// Parses each stored id back to an int and cancels it, then clears the list.
		string ids = PlayerPrefs.GetString("notifyIds", string.Empty);
		if (ids != string.Empty)
		{
			foreach (string id in ids.Split(','))
			{
				AGLocalNotifications.CancelNotification(int.Parse(id));
			}
		}

		PlayerPrefs.SetString("notifyIds", string.Empty);
	}

	/// <summary>
	/// Runs every frame. secondsLeft is max(0, firstRunTime + lockMinutes − now). While the panel
	/// is open, list order matters: once an element of a type is still locked, every later element
	/// of that type is marked disabled. Disabled elements are faded to 0.25 in long-lock mode and
	/// hidden otherwise.
	/// </summary>
	private void UpdateNewElementData()
	{
		DateTime currentTime = DateTime.UtcNow;
		var usedElementTypes = new Dictionary<string, bool>();

		foreach (var elem in UnavailableElements)
		{
			elem.secondsLeft = Mathf.Max(0, (int)(this.slimer.firstRunTime.AddMinutes(elem.lockMinutes) - currentTime).TotalSeconds);
			elem.isAvailable = elem.secondsLeft <= 0;
			elem.isEnabled = true;

			if (MainPanel.activeSelf)
			{
				elem.isEnabled = !usedElementTypes.ContainsKey(elem.elementType);
				var canvasGroup = elem.buttonObj.GetComponent<CanvasGroup>();
				if (this.slimer.IsLongLock)
				{
					canvasGroup.alpha = elem.isEnabled ? 1 : 0.25f;
				}
				else
				{
					elem.buttonObj.SetActive(elem.isEnabled);
				}
				var unavailableBadge = GameUtils.FindDeepChild(elem.buttonObj, "UnavailableBadge");
				var newBadge = GameUtils.FindDeepChild(elem.buttonObj, "NewBadge");
				if (!elem.isAvailable)
				{
					usedElementTypes[elem.elementType] = true;
				}
				unavailableBadge.SetActive(!elem.isAvailable && elem.isEnabled);
				newBadge.SetActive(
					elem.isAvailable
					&& PlayerPrefs.GetInt(GetNewIsUsedKey(elem.elementType, elem.lockMinutes), 0) == 0);
			}
		}

		// Shows the countdown as HH:MM:SS; 3725 s reads 01:02:05. In the editor, Shift moves
		// firstRunTime back so the element unlocks.
		if (ElementUnavailablePanel.activeSelf)
		{
			var currElem = CurrentUnavailableElement;
			if (currElem.isAvailable)
			{
				ElementUnavailablePanel.SetActive(false);
				return;
			}
			else
			{
				if (GameUtils.isEditorLeftShift && Input.GetKeyDown(KeyCode.LeftShift))
				{
					this.slimer.firstRunTime = currentTime.AddMinutes(-currElem.lockMinutes);
					return;
				}
                int seconds = (currElem.secondsLeft % 60);
                int minutes = ((currElem.secondsLeft / 60) % 60);
                int hours = (currElem.secondsLeft / 3600);
                ProtoNewTimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
            }
        }

		if (ElementDisabledPanel.activeSelf)
		{
			var currElem = CurrentUnavailableElement;
			if (currElem.isAvailable)
			{
				ElementDisabledPanel.SetActive(false);
				return;
			}
			else
			{
				if (GameUtils.isEditorLeftShift && Input.GetKeyDown(KeyCode.LeftShift))
				{
					this.slimer.firstRunTime = currentTime.AddMinutes(-currElem.lockMinutes);
					return;
				}
				// Days are rounded up, so 90000 s, which is about 1.04 days, shows as 2.
				var days = Mathf.CeilToInt(currElem.secondsLeft / (1f * 60 * 60 * 24));
				GameUtils.FindDeepChild(ElementDisabledPanel, "DaysText").GetComponent<Text>().text = days.ToString();
                GameUtils.FindDeepChild(ElementDisabledPanel, "DaysTextSuffix").GetComponent<Text>().text = days == 1 ? "day" : "days";
            }
        }
	}

	private UnavailableElementData CreateUnavailableElementData(CreateElementButton btn, string elemType)
	{
		var data = new UnavailableElementData();
		data.lockMinutes = btn.createElementData.lockMinutes;
		data.buttonObj = btn.gameObject;
		data.elementType = elemType;
		return data;
	}

	protected void ShowQuestLock(CreateElementData ced, bool isProto)
	{
		this.QuestLockPanel.SetActive(true);
		// The level number is shown 1-based.
		GameUtils.FindDeepChild(QuestLockPanel, "ProtoText").SetActive(isProto);
		GameUtils.FindDeepChild(QuestLockPanel, "DecoText").SetActive(!isProto);
		GameUtils.FindDeepChild(QuestLockPanel, "Description").GetComponent<Text>().text =
			string.Format(
				"To unlock, complete level {0}\nin Lu-Lu's Slime Quest",
				ced.questLevelUnlocking + 1);

	}

	/// <summary>
	/// Does nothing when no creation is running. Otherwise it finalizes first and then opens the
	/// quest.
	/// </summary>
	public void GotoQuest()
	{
		if (this.state == State.Inactive)
		{
			return;
		}

		StartCoroutine(CreateFinalizeCR(this.GotoQuestHandler));
		SetState(State.Inactive);
	}

	public void GotoQuestHandler()
	{
		QuestLockPanel.SetActive(false);
		QuestManager.Instance.OnPlayFromDIY();
	}

	/// <summary>
	/// Returns true when the element may be used. It matches the first entry with the same type and
	/// lock time. When no entry matches, it logs and lets the element through. On the first use
	/// after an unlock it sends ElementUnlock once and saves the New…IsUsed key.
	/// </summary>
	private bool SetUnavailableElement(CreateElementData ce, string elemType)
	{
		this.CurrentUnavailableElement = null;
		foreach (var ue in this.UnavailableElements)
		{
			if (ue.elementType == elemType && ue.lockMinutes == ce.lockMinutes)
			{
				this.CurrentUnavailableElement = ue;
				break;
			}
		}

		if (this.CurrentUnavailableElement == null)
		{
			Debug.LogError("Unable to find UnavailableElementData for: " + ce.elementName + ": " + elemType + ", " + ce.lockMinutes);
			return true;
		}

		var currentTime = DateTime.UtcNow;
		var secondsLeft = Mathf.Max(0, (int)(this.slimer.firstRunTime.AddMinutes(ce.lockMinutes) - currentTime).TotalSeconds);
		var isAvailable = secondsLeft <= 0;
		if (isAvailable)
		{
			if (PlayerPrefs.GetInt(GetNewIsUsedKey(elemType, ce.lockMinutes), 0) == 0)
			{
				Slimer.AnalyticsEvent("ElementUnlock", new Dictionary<string, object>()
				{
					{ "name", ce.elementName },
					{ "lockMinutes", ce.lockMinutes },
					{ "type", elemType }
				});
				PlayerPrefs.SetInt(GetNewIsUsedKey(elemType, ce.lockMinutes), 1);
			}
			return true;
		}

		Slimer.AnalyticsEvent("ElementLock", new Dictionary<string, object>());

		// An enabled element shows the countdown panel. A disabled one shows the days panel.
		var elementPanel =
			this.CurrentUnavailableElement.isEnabled
			? this.ElementUnavailablePanel
			: this.ElementDisabledPanel;
		elementPanel.SetActive(true);
		bool isProto = elemType == "proto";
		GameUtils.FindDeepChild(elementPanel, "ProtoText").SetActive(isProto);
		GameUtils.FindDeepChild(elementPanel, "ChildrenText").SetActive(!isProto);
		return false;
	}

	/// <summary>
	/// Capitalizes the type and pads the lock time to two digits: ("proto", 5) gives
	/// "NewProtoIsUsed05" and ("child", 60) gives "NewChildIsUsed60".
	/// </summary>
	private string GetNewIsUsedKey(string elemType, int lockMinutes)
	{
		return "New" + elemType.Substring(0, 1).ToUpper() + elemType.Substring(1) + "IsUsed" + lockMinutes.ToString("00");
	}

    public void Update()
	{
		UpdateNewElementData();

		timer += Time.deltaTime;
	}

	/// <summary>
	/// Setting the same state again does nothing. A change is reported only when leaving an active
	/// state, together with the seconds spent in it.
	/// </summary>
	protected void SetState(State state)
	{
		if (state == this.state)
		{
			return;
		}

		if (this.state != State.Inactive)
		{
			Slimer.AnalyticsEvent("CreateStateChange", new Dictionary<string, object>()
				{
					{ "endState", this.state.ToString() },
					{ "startState", state.ToString() },
					{ "time", timer },
				});
		}
		this.state = state;
		timer = 0;
	}

	/// <summary>
	/// Clones the template under its own parent for each entry, then destroys the template.
	/// Object.Destroy is deferred until the end of the frame.
	/// </summary>
	protected void PopulateProtoButtons()
	{
		var protos = CreateData.Instance.protos;
		var element = GameUtils.FindDeepChild(MainPanel, "CreateProtoButtonBase");
		foreach (var p in protos)
		{
			var go = Instantiate(element, element.transform.parent);
			go.GetComponent<CreateElementButton>().SetElementData(p, "CreateProtoButton");
		}
		Destroy(element);
	}

	protected void PopulateProtoColorButtons()
	{
		var protos = CreateData.Instance.protoColors;
		var element = GameUtils.FindDeepChild(MainPanel, "CreateProtoColorButtonBase");
		foreach (var p in protos)
		{
			var go = Instantiate(element, element.transform.parent);
			go.GetComponent<CreateElementButton>().SetColorData(p, "CreateProtoColorButton");
		}
		Destroy(element);
	}

	protected void PopulateDecoButtons()
	{
		var decos = CreateData.Instance.decos;
		var element = GameUtils.FindDeepChild(MainPanel, "CreateDecoButtonBase");
		foreach (var d in decos)
		{
			var go = Instantiate(element, element.transform.parent);
			go.GetComponent<CreateElementButton>().SetElementData(d, "CreateDecoButton");
		}
		Destroy(element);
	}

	protected void PopulateDecoColorButtons()
	{
		var decoColors = CreateData.Instance.decoColors;
		var templateColorButton = GameUtils.FindDeepChild(MainPanel, "CreateDecoColorButtonBase");
		foreach (var d in decoColors)
		{
			var go = Instantiate(templateColorButton, templateColorButton.transform.parent);
			go.GetComponent<CreateElementButton>().SetColorData(d, "CreateDecoColorButton");
		}

		Destroy(templateColorButton);
	}

	/// <summary>
	/// Nests a same-named copy inside each preview child, stretched to fill it and without Shadow
	/// or Outline. The copy is added under the child rather than under PreviewDecos, so the loop
	/// does not visit it.
	/// </summary>
	protected void DuplicateDecoPreviews()
	{
		var previewDecos = GameUtils.FindDeepChild(MainPanel, "PreviewDecos");

		foreach (Transform child in previewDecos.transform)
		{
			var go = Instantiate(child.gameObject);
			go.name = child.name;
			var rectTransform = go.GetComponent<RectTransform>();
			rectTransform.SetParent(child, false);
			rectTransform.localRotation = Quaternion.identity;
			rectTransform.localScale = Vector3.one;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.offsetMin = Vector2.zero;
			rectTransform.offsetMax = Vector2.zero;
			Destroy(go.GetComponent<Shadow>());
			Destroy(go.GetComponent<Outline>());
		}
	}
}
