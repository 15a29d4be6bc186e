/*
 * Runs a quiz-style level in which the player rebuilds a target slime step by step. A preview
 * first shows the level's correct answer, and then the player picks a base type, a base color and
 * a decoration with its colors. Each pick starts a stir coroutine that saves the slimer's physics
 * settings, animates, restores them in `finally` and, if the quest is still active, calls the next
 * `Show*` step; a step with no options skips ahead. Every screen change goes through `SetState`,
 * and the stir loops stop when `state` becomes Inactive. The summary scores `userAnswers` against
 * the level data, and on a full match it saves the slime and moves the stored level index forward.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The one scene instance, reachable through `Instance`. It holds the current level, the player's
/// picks and the state machine that every UI callback and coroutine below reads and advances.
/// </summary>
public class QuestManager : MonoBehaviour {
	
	/// <summary>
	/// Null until `Awake` has run. If more than one instance wakes, the last one to do so is
	/// returned.
	/// </summary>
	public static QuestManager Instance { 
		get {
			return instance;
		}
	}
	protected static QuestManager instance;

	/// <summary>
	/// PlayerPrefs key for the zero-based index of the level to play next. Only
	/// `PromoteLevelAndUnlockRewards` writes it, and `StartLevelAfterAd` reads it again at every
	/// start.
	/// </summary>
	public const string CURRENT_LEVEL_KEY = "QuestCurrentLevel";

	/// <summary>
	/// Markers that `CheckResults` stores in the string fields of `results`. A `levelName` of RIGHT
	/// is what triggers saving and promotion in `ShowSummary`.
	/// </summary>
	public const string RIGHT = "right";
	public const string WRONG = "wrong";
	public const string NOT_APPLICABLE = "na";

	/// <summary>
	/// The splash stays fully opaque for `SPLASH_SHOW_TIME` seconds and then fades over
	/// `SPLASH_FADE_OUT_TIME`. `TipShowCR` reuses the fade time for its arrow.
	/// </summary>
	public const float SPLASH_SHOW_TIME = 3f;
	public const float SPLASH_FADE_OUT_TIME = 0.6f;

	protected Slimer slimer;

	protected GameObject canvas;
	protected GameObject MainPanel;

	/// <summary>
	/// Copied from PlayerPrefs on wake and on each level start, so the promotion after a right
	/// answer is what carries progress into the next start.
	/// </summary>
	protected int currentLevelIndex;

	/// <summary>
	/// The level definition, holding both the offered options and the correct answers.
	/// `userAnswers` below reuses the same type for the player's picks.
	/// </summary>
	protected ChallengeData currentLevelData;
	protected SliderEaser StirSlider;
	protected GameObject StirExamplePanel;

	protected CanvasGroup QuestSplash;
	protected Animator PlayButtonPanel;

	protected CreateElementButton tipButtonClone;

	/// <summary>
	/// `results` is also a `ChallengeData`, but each of its answer fields holds RIGHT, WRONG or
	/// NOT_APPLICABLE, and `levelName` holds the overall outcome.
	/// </summary>
	protected ChallengeData userAnswers;
	protected ChallengeData results;
	/// <summary>
	/// `inSplash` is true from a level start with a splash until `UpdateSplashAnim` finishes the
	/// fade-out.
	/// </summary>
	protected bool inSplash;
	/// <summary>
	/// Set by `PromoteLevelAndUnlockRewards` when a reward was unlocked, so that the first Continue
	/// from the summary opens the Reward screen instead of the next level.
	/// </summary>
	protected bool rewardAfterSummary;

	/// <summary>
	/// The stir coroutines poll this every frame. Setting Inactive through a cancel or finalize is
	/// the way they are made to stop early.
	/// </summary>
	public bool IsActive { 
		get {
			return state != State.Inactive;
		}
	}

	/// <summary>
	/// The flow runs Preview, then ProtoSelect and ProtoStir, then ColorSelect and ColorStir, then
	/// ChildrenSelect and ChildrenStir, then Summary and optionally Reward. Complete is entered
	/// instead of play when the stored index is the last level.
	/// </summary>
	public enum State {
		Inactive,
		Preview,
		ProtoSelect,
		ProtoStir,
		ColorSelect,
		ColorStir,
		ChildrenSelect,
		ChildrenStir,
		Summary,
		Complete,
		Reward
	}
	/// <summary>
	/// The default value is Inactive, the first member, so the `SetState(Inactive)` call in `Awake`
	/// neither sends an event nor resets `timer`.
	/// </summary>
	public State state;
	/// <summary>
	/// Seconds spent in the current state. `SetState` zeroes it on a real change, and
	/// `UpdateSplashAnim` zeroes it when the splash ends.
	/// </summary>
	protected float timer;
	/// <summary>
	/// Seconds since `StartLevelAfterAd`, sent as "time" in the level-done and cancel events.
	/// </summary>
	protected float levelTimer;

	// asset data
	private Texture2D levelSlimeIcon;

	/// <summary>
	/// Set by `OnChangeChildColor` and read on every frame by `ChangeChildColorGrad`, so a gradient
	/// already running follows the newest pick.
	/// </summary>
	private CreateColorData selectedDecoColor;

	/// <summary>
	/// `Time.time` when the tip panel opened. `TipShowCR` and `HideTipTimer` both measure from it,
	/// and `HideTip` moves it back to shorten the wait.
	/// </summary>
	private float tipShowTime;

	/// <summary>
	/// Caches every UI reference by name lookup before any other method can use it, and adds a
	/// `SliderEaser` to the stir slider at runtime. The final `SetState` hides the quest panels.
	/// </summary>
	public void Awake() {
		instance = this;
		currentLevelIndex = PlayerPrefs.GetInt(CURRENT_LEVEL_KEY, 0);

		// set non canvas objects first
		this.slimer = GetComponent<Slimer>();


		// canvas
		this.canvas = GameObject.Find("Canvas");
		this.MainPanel = GameUtils.FindDeepChild(canvas, "QuestPanel").gameObject;

		this.StirSlider = GameUtils.FindDeepChild(MainPanel, "StirSlider").AddComponent<SliderEaser>();
		this.StirExamplePanel = GameUtils.FindDeepChild(MainPanel, "StirExamplePanel").gameObject;

		this.PlayButtonPanel = GameUtils.FindDeepChild(MainPanel, "PlayButtonPanel").GetComponent<Animator>();
		this.QuestSplash = GameUtils.FindDeepChild(MainPanel, "QuestSplash").GetComponent<CanvasGroup>();

		SetState(State.Inactive);

	}

	/// <summary>
	/// Unity runs every `Awake` before any `Start`, so `MainPanel` is already found when the button
	/// templates are cloned here.
	/// </summary>
	public void Start() {
		// The slimer later calls `OnQuestFinalize` through this registration.
		slimer.RegisterActivityFinalization (OnQuestFinalize);

		PopulateProtoButtons ();
		PopulateProtoColorButtons ();
		PopulateDecoButtons ();
		PopulateDecoColorButtons ();
		DuplicateDecoPreviews ();
	}

	/// <summary>
	/// Returns the stored index plus one, capped at the last level index. With 10 levels, a stored
	/// 3 gives 4, and a stored 9 gives 10, which is capped to 9.
	/// </summary>
	public int GetCurrentDisplayLevel ()
	{

		int unlockedLevel = PlayerPrefs.GetInt (QuestManager.CURRENT_LEVEL_KEY, 0) + 1;
		return Mathf.Min (QuestData.Instance.levels.Count - 1, unlockedLevel);
	}

	public void OnPlayFromDIY() {
		StartLevel ("DIY", true);
	}

	public void OnPlayFromFunArea() {
		StartLevel ("FunArea", true);
	}

	/// <summary>
	/// From Summary with a reward pending, the first press shows Reward. The next press finds the
	/// state is Reward, not Summary, and starts the next level.
	/// </summary>
	public void OnPlayContinue() {
		Debug.Log ("" + (state == State.Summary) + " " + rewardAfterSummary);
		if (state == State.Summary && rewardAfterSummary) {
			SetState (State.Reward);
			AudioManager.Instance.Play ("Reward");
			return;
		}
		StartLevel ("Success", false);
	}
	public void OnPlayRetry() {
		StartLevel ("Retry", false);
	}

	/// <summary>
	/// Switches the app to the fun state. When `ShowIfAvailable` returns false, the level starts at
	/// once; otherwise the start is handed over as the callback.
	/// </summary>
	public void StartLevel(string from, bool showSplash) {

		slimer.SetAppState(AppState.Fun);
		slimer.BusyPanelShow (false);

		System.Action showLevelStart = () => {
			StartLevelAfterAd(from, showSplash);
		};

		if (!AdManager.Instance.ShowIfAvailable (AdFlow.Change, showLevelStart, null)) {
			showLevelStart ();
		}
	}
		
	/// <summary>
	/// Builds a fresh attempt: `userAnswers` is emptied, the level data is read again from the
	/// stored index, and `ShowChallenge` enters Preview with the answer slime shown.
	/// </summary>
	public void StartLevelAfterAd(string from, bool showSplash) {

		slimer.BusyPanelHide (); 

		// `QuestFinalizeCR` clears `interactable`, so it has to be set again on each start.
		MainPanel.GetComponent<CanvasGroup> ().interactable = true;

		levelTimer = 0f;

		currentLevelIndex = PlayerPrefs.GetInt(CURRENT_LEVEL_KEY, 0);
		this.currentLevelData = QuestData.Instance.levels[currentLevelIndex];
		this.userAnswers = new ChallengeData ();

		slimer.DisableMainUI();

		ShowChallenge();

		// With a splash, the play button is pushed out of frame until `UpdateSplashAnim` brings it
		// back after the fade. Without one, it appears at once.
		if (showSplash) {
			this.PlayButtonPanel.SetTrigger("OutOfFrame");
			this.QuestSplash.gameObject.SetActive(true);
			QuestSplash.alpha = 1f;
			inSplash = true;
		} else {
			this.PlayButtonPanel.SetTrigger("Appear");
			this.QuestSplash.gameObject.SetActive(false);
			inSplash = false;
		}

		// When the stored index is the last entry of `levels`, the state goes straight to Complete
		// after the preview setup, and a different analytics event is sent.
		if (currentLevelIndex == QuestData.Instance.levels.Count - 1) {
			SetState (State.Complete);
			AudioManager.Instance.Play ("Complete");

			Slimer.AnalyticsEvent ("QuestComplete", new Dictionary<string, object> () {
				{ "startFrom", from },
				{ "levelIndex", currentLevelIndex.ToString() }
			});
		} else {
			Slimer.AnalyticsEvent ("QuestStartLevel", new Dictionary<string, object> () {
				{ "startFrom", from },
				{ "levelIndex", currentLevelIndex.ToString() },
				{ "levelName", currentLevelData.levelName }
			});
		}
	}

	/// <summary>
	/// The icon is rendered while the answer slime from `PreviewAnswer` is still on screen. Only
	/// after that is the default slime loaded, so both canisters show the target and not a blank
	/// slime.
	/// </summary>
	public void OnPreviewPlay() {
		levelSlimeIcon = this.slimer.RenderSlimeIcon ();
		GameUtils.FindDeepChild(MainPanel, "TipSlime").GetComponent<SlimeInCanister>().Set(levelSlimeIcon, currentLevelData.levelName);

		GameUtils.FindDeepChild(MainPanel, "TipButtonSlime").GetComponent<SlimeInCanister>().Set(levelSlimeIcon, currentLevelData.levelName);

		slimer.Bowl.SetActive(true);
		transform.position = new Vector3 (0f, 0f, 40f);
		slimer.SetViewMode(Slimer.SlimeViewMode.QuestBowl);
		slimer.ChangeSlime(Slimer.DEFAULT_SLIME_NAME);

		ShowProtoSelection ();
	}

	/// <summary>
	/// Preview state, a 30 fps cap and the answer slime, with the level number shown one-based.
	/// Index 0 reads "Level 1".
	/// </summary>
	protected void ShowChallenge() {
		SetState (State.Preview);

		Application.targetFrameRate = 30;

		this.slimer.EnableSlimeGraphics ();
		this.PreviewAnswer ();
		GameUtils.FindDeepChild(MainPanel, "LevelPreviewNumber").GetComponent<Text>().text = "Level " + (currentLevelIndex + 1);
		GameUtils.FindDeepChild(MainPanel, "LevelPreviewName").GetComponent<Text>().text = currentLevelData.levelName;
	}

	/// <summary>
	/// If the tip has been open for more than 0.5 s, `tipShowTime` is moved 5 s back, so the 2 s
	/// wait in `HideTipTimer` is already over and the fade starts on the next frame. For example,
	/// opened at t=10 and hidden at t=11 gives a shifted value of 5, and 11-5 is at least 2. Hidden
	/// at t=10.3, there is no shift, and the fade waits until t=12.
	/// </summary>
	public void HideTip ()
	{
		if (Time.time - tipShowTime > 0.5f) {
			tipShowTime -= 5f;
		}
		StartCoroutine (HideTipTimer ());
	}

	/// <summary>
	/// Waits until 2 s after `tipShowTime`, then fades and shrinks the panel and deactivates it. It
	/// ends without changes if the panel is closed during the wait.
	/// </summary>
	private IEnumerator HideTipTimer ()
	{
		GameObject panel = GameUtils.FindDeepChild(MainPanel, "QuestTipPanel");
		// Any `SetState` deactivates the tip panel, which is how this wait is cancelled.
		while (Time.time - tipShowTime < 2f) {			
			if (!panel.activeSelf) {
				// cancelled
				yield break;
			}
			yield return null;
		}

		CanvasGroup cg = panel.GetComponent<CanvasGroup>();
		Transform innerPanel = GameUtils.FindDeepChild (panel.transform, "InnerPanel");

		float d = 0;
		float fromA = cg.alpha;
		float fromS = innerPanel.localScale.x;
		do {
			// Alpha reaches 0 at 0.2 s. The scale's ease input already reaches 1 at 0.12 s, so the
			// panel shrinks before the fade ends.
			d += Time.deltaTime;
			cg.alpha = Mathf.Lerp(fromA, 0, d/0.2f);
			innerPanel.localScale = Vector3.one * Mathf.Lerp (fromS, 0f, GameUtils.EaseSigmoid (d/0.12f, 1));
			yield return null;
		} while (d < 0.2f);

		panel.SetActive(false);
	}

	/// <summary>
	/// Fades the tip in over 0.2 s measured from `tipShowTime`, waits 3 s, then fades the pointing
	/// arrow in over `SPLASH_FADE_OUT_TIME`. Only the fade-in part checks for cancellation.
	/// </summary>
	private IEnumerator TipShowCR (){
		
		GameObject QuestTipPanel = GameUtils.FindDeepChild (MainPanel, "QuestTipPanel");
		Image Arrow = GameUtils.FindDeepChild (QuestTipPanel, "Arrow").GetComponent<Image> ();
		Arrow.SetAlpha (0f);

		CanvasGroup cg = QuestTipPanel.GetComponent<CanvasGroup> ();
		Transform innerPanel = GameUtils.FindDeepChild (QuestTipPanel.transform, "InnerPanel");

		float d = 0;
		// animate in
		do {
			if (!QuestTipPanel.activeSelf) {
				// cancelled
				yield break;
			}

			// Measured from `tipShowTime` and not counted per frame, so moving that value back in
			// `HideTip` also ends this fade-in at once.
			d = (Time.time - tipShowTime)/0.2f;
			cg.alpha = Mathf.Lerp(0f, 1, d);
			// `d*2-1` holds the scale at 0.8 for the first half, because Lerp clamps. At d=0.75
			// the factor is 0.5 and the scale is 0.9; at d=1 it is 1.
			innerPanel.localScale = Vector3.one * Mathf.Lerp(0.8f, 1, d*2-1);
			yield return null;
		} while (d < 1f);

		// wait - 3s
		d = 0;
		while (d < 3f) {
			yield return null;
			d += Time.deltaTime;
		}

		// fade in the arrow
		d = 0;
		while (d < QuestManager.SPLASH_FADE_OUT_TIME) {
			Arrow.SetAlpha (d/QuestManager.SPLASH_FADE_OUT_TIME);
			yield return null;
			d += Time.deltaTime;
		}
		Arrow.SetAlpha (1f);
	}

	/// <summary>
	/// Any earlier clone is destroyed first so that only one copy sits in the panel. In tutorial
	/// mode, the close button is hidden, the question text and arrow are shown, and the active
	/// button holding the correct answer for the current state is cloned on top of the panel.
	/// </summary>
	public void ShowTip (bool isTutorial)
	{
		if (this.tipButtonClone != null) {
			Destroy (tipButtonClone.gameObject);
		}

		this.tipShowTime = Time.time;

		GameObject panel = GameUtils.FindDeepChild(MainPanel, "QuestTipPanel");
		panel.SetActive(true);

		StartCoroutine (TipShowCR ());

		GameUtils.FindDeepChild(panel, "CloseBtn").SetActive(!isTutorial);

		Text TutorialText = GameUtils.FindDeepChild(panel, "Description").GetComponent<Text>();
		TutorialText.gameObject.SetActive (isTutorial);

		GameObject ArrowAnchor = GameUtils.FindDeepChild (panel, "ArrowAnchor");
		ArrowAnchor.SetActive (isTutorial);

		if (isTutorial) {
			CreateElementButton corrButton = null;
			switch (state) {
			case State.ProtoSelect:
				// Only buttons that are currently active are matched, so the clone is the one the
				// player can actually see in the option list.
				corrButton = GameUtils.FindDeepChildren<CreateElementButton> (MainPanel.transform).Find (
					(b) => b.gameObject.activeSelf && b.createElementData.elementName == currentLevelData.protoAnswer);

				Text tipSlimeLabel = GameUtils.FindDeepChild (panel, "TipSlimeLabel").GetComponent<Text> ();

				TutorialText.text = "What is the slime type?";
				break;
			case State.ColorSelect:
				corrButton = GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform).Find(
					(b) => b.gameObject.activeSelf && b.createColorData.colorName == currentLevelData.protoColorAnswer);

				TutorialText.text = "What is this slime's color?";
				break;
			case State.ChildrenSelect:
				corrButton = GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform).Find(
					(b) => b.gameObject.activeSelf && b.createElementData.elementName == currentLevelData.decoAnswer);
				
				TutorialText.text = "Match the decoration type";
				break;
			}

			if (corrButton != null) {
				// The clone is placed at the original's world position and scale, so it lines up
				// exactly over the real button beneath the tip panel.
				this.tipButtonClone = Instantiate (corrButton);
				tipButtonClone.transform.parent = panel.transform;
				tipButtonClone.transform.position = corrButton.transform.position;
				tipButtonClone.transform.localScale = corrButton.transform.localScale;

				// `GetWorldCorners` fills the array as bottom-left, top-left, top-right,
				// bottom-right. Averaging the first and third gives the centre: corners (100,50)
				// and (300,150) give (200,100).
				Vector3[] corners = new Vector3[4];
				tipButtonClone.GetComponent<RectTransform>().GetWorldCorners(corners);

				Vector3 pos = ArrowAnchor.transform.position;
				// Moving the anchor to the last sibling draws the arrow above the clone that was
				// just added to the same parent.
				ArrowAnchor.transform.SetAsLastSibling();
				pos.x = (corners[0].x + corners[2].x)/2;
				pos.y = (corners[0].y + corners[2].y)/2;
				ArrowAnchor.transform.position = pos;
			} else {
				Debug.LogError("Cant find correct button to clone.");
			}
		}
	}

	/// <summary>
	/// Builds the target slime from the level's answers. The color answer sets the body color,
	/// unless it is "None", in which case the base type's own color is used.
	/// </summary>
	protected void PreviewAnswer() {

		this.slimer.SetViewMode(Slimer.SlimeViewMode.FullScreen);
		this.slimer.ChangeSlime(this.currentLevelData.protoAnswer);

		Color protoColor;
		if (currentLevelData.protoColorAnswer != "None") {
			protoColor = CreateData.Instance.allProtoColors [currentLevelData.protoColorAnswer].mainColor;
		} else {
			protoColor = CreateData.Instance.allProtos[currentLevelData.protoAnswer].color;
		}
		this.slimer.ChangeSlimeColor (protoColor);

		// Decorations are added only when the level offers them and the answer is not "None".
		if (currentLevelData.HasDecoOptions && currentLevelData.decoAnswer != "None") {
			SlimeData childSlimeData = SlimeStorage.GetSlimeData (currentLevelData.decoAnswer);
			childSlimeData.ApplyChildren (this.slimer);
			// This can only lower the speed. It moves 70% toward the child's speed and keeps the
			// smaller value: 1 and 0.4 give 0.58, while 1 and 1.5 give 1.35, of which the minimum
			// 1 is kept.
			slimer.physicsSpeed = Mathf.Min (slimer.physicsSpeed, Mathf.Lerp (slimer.physicsSpeed, childSlimeData.physicsSpeed, 0.7f));

			CreateElementData deco = CreateData.Instance.allDecos [currentLevelData.decoAnswer];
			if (deco.childOverrideSound) {
				childSlimeData.ApplyAudio (this.slimer);
			}

			// showing override colors
			if (this.slimer.childMaterials != null) {
				CreateColorData color = CreateData.Instance.allDecoColors [currentLevelData.decoColorAnswer];
				if (!color.defaultColor) {
					// Each color is copied onto the child material of the same index, keeping that
					// material's alpha. The loop stops at the shorter of the two lists.
					for (int i = 0; i < color.colors.Count; i++) {
						if (this.slimer.childMaterials.Length <= i) {
							break;
						}

						Color c = color.colors [i];
						c.a = this.slimer.childMaterials [i].color.a;
						this.slimer.childMaterials [i].color = c;
					}
				} else if (deco.childAutoColor) {
					ApplyAutoColor ();
				}
			}

			this.slimer.CreateAllChildObjects();
		}
	}

	public void OnQuestCancel() {
		GameUtils.FindDeepChild(MainPanel, "QuestCancelPanel").SetActive(true);
	}

	/// <summary>
	/// `StartCoroutine` runs the coroutine up to its first yield right away, so the cancel event
	/// still records the state before it is set to Inactive. That Inactive state then makes every
	/// running stir loop stop.
	/// </summary>
	public void OnQuestCancelConfirm() {
		StartCoroutine (QuestFinalizeCR (true));
		SetState(State.Inactive);
	}

	/// <summary>
	/// Returns false and does nothing when no quest is running. Otherwise it ends the quest like a
	/// confirmed cancel and returns true.
	/// </summary>
	public bool OnQuestFinalize() {
		
        if (!IsActive)
        {
            return false;
        }

		StartCoroutine (QuestFinalizeCR(false));
		SetState(State.Inactive);
        return true;
	}

	/// <summary>
	/// With no base-type options, the correct base is poured and stirred by itself in one second.
	/// Otherwise, only the buttons named in `protoOptions` are shown.
	/// </summary>
	protected void ShowProtoSelection(){
		if (currentLevelData.HasProtoOptions == false) {
			CreateElementData data = CreateData.Instance.allProtos[currentLevelData.protoAnswer];

			SetState (State.ProtoStir);
			StartCoroutine (CreateProtoWithAnimation (data, 1f, true));


		} else {
			SetState (State.ProtoSelect);
			CreateElementButton[] buttons = GameUtils.FindDeepChild(MainPanel, "QuestProtoPanel").GetComponentsInChildren<CreateElementButton>(true);
			foreach (CreateElementButton button in buttons) {
				button.gameObject.SetActive((currentLevelData.protoOptions.Contains (button.createElementData.elementName)));
			}

			GameUtils.FindDeepChild(MainPanel, "ProtosScrollRect").GetComponent<QuestHorizontalList>().FixList();

			if (currentLevelData.isTutorial) {
				this.ShowTip (true);
			}
		}
	}

	/// <summary>
	/// Steps with no options are skipped: no color options leads to the decoration step, and from
	/// there no decoration options leads to the summary.
	/// </summary>
	protected void ShowProtoColorsSelection(){
		if (!currentLevelData.HasProtoColorOptions) {
			ShowDecoSelection ();
			return;
		}
		SetState(State.ColorSelect);

		CreateElementButton[] buttons = GameUtils.FindDeepChild(MainPanel, "QuestColorPanel").GetComponentsInChildren<CreateElementButton>(true);
		foreach (CreateElementButton button in buttons) {
			button.gameObject.SetActive((currentLevelData.protoColorOptions.Contains (button.createColorData.colorName)));
		}
		GameUtils.FindDeepChild(MainPanel, "ColorScrollRect").GetComponent<QuestHorizontalList>().FixList();

		if (currentLevelData.isTutorial) {
			this.ShowTip (true);
		}
	}

	protected void ShowDecoSelection(){
		if (!currentLevelData.HasDecoOptions) {
			ShowSummary ();
			return;
		}

		SetState(State.ChildrenSelect);

		CreateElementButton[] buttons = GameUtils.FindDeepChild(MainPanel, "QuestChildrenPanel").GetComponentsInChildren<CreateElementButton>(true);
		foreach (CreateElementButton button in buttons) {
			button.gameObject.SetActive((currentLevelData.decoOptions.Contains (button.createElementData.elementName)));
		}
		GameUtils.FindDeepChild(MainPanel, "ChildrenScrollRect").GetComponent<QuestHorizontalList>().FixList();

		if (currentLevelData.isTutorial) {
			this.ShowTip (true);
		}
	}

	/// <summary>
	/// Records the pick and starts a 10 s stir, which the player drives by touching the slime.
	/// </summary>
	public void OnQuestProto(CreateElementButton button) {
		CreateElementData slime = button.createElementData;
		userAnswers.protoAnswer = slime.elementName;

		SetState(State.ProtoStir);

		StartCoroutine (CreateProtoWithAnimation (slime, 10f, false));		
	}
		
	/// <summary>
	/// Pours the chosen base into the bowl and runs three equal stir parts. The slimer settings are
	/// saved before the changes and put back in `finally`, which also runs when a loop breaks on
	/// Inactive. The next step is called only if the quest is still active.
	/// </summary>
	private IEnumerator CreateProtoWithAnimation(CreateElementData ce, float duration, bool skipStir) {

		yield return null;

		slimer.ChangeSlime(ce.elementName);

		Color protoColor;
		// When the player still has to pick a color, or the answer has no color, the base shows
		// its own color. Otherwise, the fixed color answer is applied now.
		if (this.currentLevelData.HasProtoColorOptions || this.currentLevelData.protoColorAnswer == "None") {
			protoColor = ce.color;
		} else {
			protoColor = CreateData.Instance.allProtoColors [currentLevelData.protoColorAnswer].mainColor;
		}
		this.slimer.ChangeSlimeColor (protoColor);

		var mat = GetComponent<MeshRenderer>().material;

		float rmc = slimer.relativeMovementConstraint;
		bool ifds = slimer.isFixedDuringSwipe;
		float ps = slimer.physicsSpeed;
		float rl = slimer.refractionLevel;
		float aup = slimer.audioSlimeMove.pitch;
		float startPitch = slimer.audioSlimeMove.pitch * 0.8f;

		float tf = slimer.tightnessFactor;
		float nv = mat.GetFloat ("_BumpScale");
		Vector3 pos = new Vector3 ();
		try {
			// show a stir panel
			this.StirSlider.Set (0, false);
			this.StirExamplePanel.SetActive (true);

			// Always 0, so the bump strength rises from none to 70% of `nv` in part two and to
			// full `nv` in part three.
			float startNormalValue = nv * 0;
			mat.SetFloat ("_BumpScale", startNormalValue);
			slimer.audioSlimeMove.pitch = startPitch;

			// `pos` is the origin. The pour moves the slime from z=6.5 toward `partFill`, which is
			// the origin when the stir is skipped and 75% of the way there otherwise, z=1.625.
			Vector3 startPos = pos + new Vector3 (0, 0, 6.5f);
			// With the player's 10 s, each part is about 3.33 s. With the 1 s automatic pour, each
			// part is about 0.33 s.
			float PART_DURATION = duration / 3;
			slimer.relativeMovementConstraint = 0.06f;
			slimer.isFixedDuringSwipe = false;
			slimer.physicsSpeed = 1;
			slimer.refractionLevel = 1.2f;
			slimer.tightnessFactor = 1;

			Vector3 partFill = skipStir ? pos : Vector3.Lerp (startPos, pos, 0.75f);

			if (IsActive) {
				yield return null;
			}

			if (IsActive) {
				yield return null;
			}

			float d = 0;
			slimer.audioPour.Play ();
			float preStirDuration = skipStir ? 0.7f : 2f;
			// The pour runs 0.7 s when skipping and 2 s otherwise. The square root makes it fast
			// at first: half the time covers about 71% of the distance.
			while (d < preStirDuration) {
				if (!IsActive) {
					break;
				}
				d += Time.deltaTime;

				// Held Left Shift in the editor adds 5 s, which ends each loop at once.
				if (GameUtils.isEditorLeftShift) {
					// skip
					d += 5f;
				}

				transform.position = Vector3.Lerp (startPos, partFill, Mathf.Pow(d/preStirDuration, 0.5f));
				yield return null;
			}

			InitStirPanel(!skipStir, "TextProto");

			// stirring
			float total = 0;
			d = 0;
			while (d < PART_DURATION) {
				if (!IsActive) {
					break;
				}

				// Time advances only while a finger drives the slime, unless the stir is skipped,
				// so the player controls how long the stir takes.
				if (skipStir || slimer.IsFingerActive) {
					d += Time.deltaTime;
					total += Time.deltaTime;
					StirExamplePanel.SetActive(false);
				}

				if (GameUtils.isEditorLeftShift) {
					// skip
					d += 5f;
				}
				// `total` sums all three parts, so the slider reaches 1 when they all finish: 3.33
				// s times 3 over 10 s.
				StirSlider.Set((total/duration), true);
				yield return null;
			}

			d = 0;
			while (d < PART_DURATION) {
				if (!IsActive) {
					break;
				}

				if (skipStir || slimer.IsFingerActive) {
					d += Time.deltaTime;
					total += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift) {
					// skip
					d += 5f;
				}

				slimer.refractionLevel = Mathf.Lerp(1.2f, rl, d / PART_DURATION);
				transform.position = Vector3.Lerp (partFill, (pos + partFill)/2, GameUtils.EaseSigmoid(d / PART_DURATION, 10));

				// Part two covers the first half of the pitch rise and part three the second half,
				// so the pitch climbs steadily from 80% back to the saved value.
				slimer.audioSlimeMove.pitch = Mathf.Lerp (startPitch, aup, d / PART_DURATION / 2f);
				mat.SetFloat ("_BumpScale", Mathf.Lerp (startNormalValue, nv * 0.7f, d / PART_DURATION));
				StirSlider.Set((total/duration), true);
				yield return null;
			}
				
			mat.SetFloat ("_BumpScale", nv);
			slimer.refractionLevel = rl;

			d = 0;
			while (d < PART_DURATION) {
				if (!IsActive) {
					break;
				}

				if (skipStir || slimer.IsFingerActive) {
					d += Time.deltaTime;
					total += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift) {
					// skip
					d += 5f;
				}
				slimer.physicsSpeed = Mathf.Lerp(1f, Mathf.Max(ps, 0.38f), d / PART_DURATION);
				slimer.audioSlimeMove.pitch = Mathf.Lerp(startPitch, aup, 0.5f + d / PART_DURATION / 2f);
				slimer.tightnessFactor = Mathf.Lerp(1f, tf, d / PART_DURATION);

				mat.SetFloat ("_BumpScale", Mathf.Lerp (nv * 0.7f, nv, d / PART_DURATION));
				transform.position = Vector3.Lerp ((pos + partFill)/2, pos, GameUtils.EaseSigmoid(d / PART_DURATION, 10));
				StirSlider.Set((total/duration), true);
				yield return null;
			}

		} finally {

			slimer.relativeMovementConstraint = rmc;
			slimer.isFixedDuringSwipe = ifds;
			slimer.physicsSpeed = ps;
			slimer.refractionLevel = rl;
			slimer.tightnessFactor = tf;

			slimer.audioSlimeMove.pitch = aup;
			transform.position = pos;
			mat.SetFloat ("_BumpScale", nv);

			// hid the stir panel
			InitStirPanel(false);

			slimer.DisableFingers();

			if (IsActive) {
				// go to next phase
				ShowProtoColorsSelection();
			}
		}
	}
		
	/// <summary>
	/// "None" gets a short pause instead of a color animation.
	/// </summary>
	public void OnQuestColor(CreateElementButton button) {
		userAnswers.protoColorAnswer = button.createColorData.colorName;

		SetState(State.ColorStir);

		if (button.createColorData.colorName == "None") {
			StartCoroutine (CreateColorNoneCR ());
		} else {
			StartCoroutine (CreateColorWithAnimation(button.createColorData.mainColor, 10f));
		}
	}

	/// <summary>
	/// Waits half a second, or less when Left Shift is held or the quest stops, then moves to the
	/// decoration step if still active.
	/// </summary>
	private IEnumerator CreateColorNoneCR() {
		
		float endTime = Time.time + 0.5f;
		while (Time.time < endTime) {
			if (!IsActive) {
				break;
			}

			if (GameUtils.isEditorLeftShift) {
				// skip
				break;
			}

			yield return null;
		}


		if (IsActive) {
			ShowDecoSelection ();
		}
	}

	/// <summary>
	/// Shows a colored spot that spreads through the slime and is then baked into its texture. The
	/// color is applied once to capture the resulting pixels, and the old pixels are restored so
	/// the body still looks unchanged. An extra tinted material then grows, is stirred in, is
	/// replaced by the captured pixels and fades out.
	/// </summary>
	private IEnumerator CreateColorWithAnimation(Color newColor, float duration) {
		
		float rmc = slimer.relativeMovementConstraint;
		float ps = slimer.physicsSpeed;
		bool ifds = slimer.isFixedDuringSwipe;

		try {

			// show a stir panel
			this.StirSlider.Set (0, false);
			this.StirExamplePanel.SetActive (true);


			Renderer rend = GetComponent<Renderer>();
			Texture2D tx = (Texture2D)rend.material.mainTexture;
			Color[] pixelsBefore = tx.GetPixels();
			slimer.ChangeSlimeColor(newColor);
			Color[] pixelsAfter = tx.GetPixels();
			tx.SetPixels(pixelsBefore);
			tx.Apply();

			// apply the new color to the renderer.materials[1]
			if (IsActive) {
				yield return null;
			}
			// With more than one material already present, the animation ends here, and `finally`
			// still restores the settings and advances.
			if (rend.materials.Length > 1) {
				Debug.LogWarning ("Expected material count is 1");
				yield break;
			}

			Material[] materials = new Material[rend.materials.Length + 1];
			int i = 0;
			for (; i < rend.materials.Length; i++) {
				materials[i] = rend.materials[i];
			}

			slimer.relativeMovementConstraint = 0.06f;
			slimer.isFixedDuringSwipe = false;
			slimer.physicsSpeed = Mathf.Max(ps, 0.38f);
	
			const float MAX_ALPHA = 0.6f;
			Material colormat = Instantiate<Material>(Resources.Load<Material>("Materials/Spot"));
			float[] hsv = GameUtils.GetColorHSV (newColor);
			// Saturation is scaled by 1.7 and value is mapped as (v-0.2)*2, so v 0.6 becomes 0.8
			// and s 0.5 becomes 0.85.
			colormat.color = Color.HSVToRGB(hsv[0], hsv[1] * 1.7f, (hsv[2] - 0.2f) * 2);
			colormat.SetFloat ("_AlphaFactor", MAX_ALPHA);
			materials[i] = colormat;
			rend.materials = materials;

			float PART_DURATION = duration / 2f;
			float d = 0;

			// A small push at the centre vertex, together with the drip sound, marks the moment
			// the color lands.
			slimer.vecData [slimer.vi (slimer.xmid, slimer.ymid)].velocity += new Vector3 (0, 0, 0.2f);
			slimer.audioDrip.transform.SetWorldPosVals(this.transform.position.x, this.transform.position.y);
			slimer.audioDrip.Play ();

			while (d < 1) {
				if (!IsActive) {
					break;
				}

				// Texture scale runs from 20 toward 4 over one second. The 0.04 power front-loads
				// it: at d=0.5 the factor is about 0.973 and the scale about 4.4.
				float scale = (Mathf.Lerp(20f, 4f, Mathf.Pow (d/1f, 0.04f)));
				colormat.mainTextureScale = new Vector2 (scale, scale);
				// Keeps the scaled texture centred. A scale of 4 needs an offset of -1.5.
				float offset = (1 - scale) * 0.5f;
				colormat.mainTextureOffset = new Vector2 (offset, offset);
				yield return null;
				d += Time.deltaTime;

				if (GameUtils.isEditorLeftShift) {
					// skip
					d += 5f;
				}
			}
			
			InitStirPanel(true, "TextColor");

			// stirring
			float total = 0;
			d = 0;
			while (d < PART_DURATION) {
				if (!IsActive) {
					break;
				}

				// Without a finger, progress runs at 5%, so part one still ends after about 100 s
				// of idle time with the 5 s part.
				if (slimer.IsFingerActive) {
					total += Time.deltaTime;
					d += Time.deltaTime;
					StirExamplePanel.SetActive(false);
				} else {
					// being safer still
					total += Time.deltaTime * 0.05f;
					d += Time.deltaTime * 0.05f;
				}
				if (GameUtils.isEditorLeftShift) {
					// skip
					d += 5f;
				}

				float scale = (Mathf.Lerp(4f, 0.6f, GameUtils.EaseSigmoid (d/PART_DURATION, 3f, -1f)));
				colormat.mainTextureScale = new Vector2 (scale, scale);
				float offset = (1 - scale) * 0.5f;
				colormat.mainTextureOffset = new Vector2 (offset, offset);

				// `d0` rises from 0 to 1 only in the last quarter of the part, between 3.75 s and
				// 5 s at the 10 s duration, lifting the spot's opacity from 0.6 to 0.95.
				float d0 = Mathf.Clamp01 ((d - PART_DURATION * 0.75f) / (PART_DURATION * 0.25f));
				colormat.SetFloat ("_AlphaFactor", Mathf.Lerp (MAX_ALPHA, 0.95f, d0));

				StirSlider.Set((total/duration), true);
				yield return null;
			}


			// apply the new color to the main texture
			tx.SetPixels(pixelsAfter);
			tx.Apply();

			// fade the material
			d = 0;
			while (d < PART_DURATION) {
				if (!IsActive) {
					break;
				}

				if (slimer.IsFingerActive) {
					total += Time.deltaTime;
					d += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift) {
					// skip
					d += 5f;
				}

				colormat.SetFloat ("_AlphaFactor", Mathf.Lerp (0.95f, 0, GameUtils.EaseSigmoid (d / PART_DURATION, 8, 0.3f)));

				StirSlider.Set((total/duration), true);
				yield return null;
			}

			// remove material with the original color
			materials = new Material[rend.materials.Length - 1];
			for (i = 0; i < materials.Length; i++) {
				materials[i] = rend.materials[i];
			}
			rend.materials = materials;
			Destroy (colormat);

		} finally {
			slimer.relativeMovementConstraint = rmc;
			slimer.isFixedDuringSwipe = ifds;
			slimer.physicsSpeed = ps;

			// hid the stir panel
			InitStirPanel(false);

			slimer.DisableFingers();

			if (IsActive) {
				// go to next phase
				ShowDecoSelection();
			}
		}
	}

	/// <summary>
	/// "None" clears the children and goes straight to the stir. A decoration whose data has no
	/// child materials skips the color choice. Otherwise, the color panel is set up with only the
	/// level's color options visible.
	/// </summary>
	public void OnQuestChildren(CreateElementButton button) {
		CreateElementData child = button.createElementData;
		GameObject CreateChildrenColorPanel = GameUtils.FindDeepChild(MainPanel, "QuestChildrenColorPanel");

		selectedDecoColor = null;
		userAnswers.decoAnswer = child.elementName;

		if (userAnswers.decoAnswer == "None") {
			slimer.childMaterials = null;
			slimer.childCount = 0;

			OnQuestChildColorDone ();
			return;
		}

		SlimeData childSlimeData = SlimeStorage.GetSlimeData (userAnswers.decoAnswer);
		childSlimeData.ApplyChildren (this.slimer);

		if (slimer.childMaterials == null || slimer.childMaterials.Length == 0) {
			// skip color
			OnQuestChildColorDone ();
			return;
		}

		GameObject CreateColorPreview = GameUtils.FindDeepChild(CreateChildrenColorPanel, "Preview");

		// The first button in the panel, found even when inactive, serves as the preview, and its
		// color data is overwritten below.
		CreateElementButton previewButton = CreateChildrenColorPanel.GetComponentsInChildren<CreateElementButton>(true) [0];

		CreateElementButton defaultColor = null;
		CreateElementButton corrColor = null;
		foreach (CreateElementButton colorButton in CreateChildrenColorPanel.GetComponentsInChildren<CreateElementButton>(true)) {
			if (currentLevelData.decoColorAnswer == colorButton.createColorData.colorName) {
				corrColor = colorButton;
			}

			if (currentLevelData.decoColorOptions.Contains (colorButton.createColorData.colorName)) {
				colorButton.gameObject.SetActive (true);
				// The initial selection is the first visible option in panel order. When no option
				// is visible, it falls back to the button for the correct color.
				if (defaultColor == null) {
					defaultColor = colorButton;
				}
			} else {
				colorButton.gameObject.SetActive (false);
			}
		}

		if (defaultColor == null) {
			defaultColor = corrColor;
		}

		bool singleColor = child.childSingleColor || !currentLevelData.HasDecoColorOptions;
		GameUtils.FindDeepChild(CreateChildrenColorPanel, "ChildColorScollRect").SetActive(!singleColor);
		GameUtils.FindDeepChild(CreateChildrenColorPanel, "TitleChoose").SetActive(!singleColor);
		GameUtils.FindDeepChild(CreateChildrenColorPanel, "TitleNoChoose").SetActive(singleColor);

		if (singleColor) {
			userAnswers.decoColorAnswer = currentLevelData.decoColorAnswer;
		}


		// Preview slots D0 to D2 take the child materials' textures and colors at full alpha, or
		// white for auto-colored decorations. Slots with no material get no texture and are
		// hidden.
		for (int i = 0; i < 3; i++) {
			Color c = Color.clear;
			Texture tex = null;
			if (slimer.childMaterials.Length > i) {
				var material = slimer.childMaterials[i];
				c = material.color;
				tex = material.mainTexture; 
				c.a = 1;
				if (child.childAutoColor) {
					c = Color.white;
				}
			}

			previewButton.createColorData.colors[i] = c;

			Color cp = c;
			// Images start transparent, and `ChangeChildColorGrad` then fades them toward the
			// selected colors.
			cp.a = 0;
			List<Transform> elements = GameUtils.FindDeepChildren(CreateColorPreview.transform, "D"+i);
			foreach (Transform element in elements) {
				if (element.childCount > 0) {
					// Child scale 1 to 6 maps to an image scale of 0.4 to 1. A child scale of 3.5
					// gives 0.7.
					element.localScale = Vector3.one * Mathf.Lerp (0.4f, 1, (slimer.childScale - 1) / (6 - 1));
				}
				var rawimg = element.GetComponent<RawImage>();
				rawimg.texture = tex;
				rawimg.color = cp;
				rawimg.gameObject.SetActive (tex != null);
			}
		}


		// renders the preview
		previewButton.SetColorData (previewButton.createColorData);

		OnChangeChildColor (defaultColor);
		CreateChildrenColorPanel.SetActive (true);

		GameUtils.FindDeepChild (MainPanel, "ChildColorScollRect").GetComponent<QuestHorizontalList> ().FixList ();
	}

	/// <summary>
	/// Only the tapped button's "Selector" child is shown among its siblings. The choice is
	/// recorded in both `selectedDecoColor` and `userAnswers`.
	/// </summary>
	public void OnChangeChildColor(CreateElementButton colorButton) {

		// play some animation 
		GameUtils.FindDeepChild(MainPanel, "QuestChildrenColorPanel").GetComponent<AudioSource>().Play();

		// animate selector
		foreach (Transform otherColor in colorButton.transform.parent) {
			otherColor.Find ("Selector").gameObject.SetActive (otherColor.gameObject == colorButton.gameObject);
		}
			
		selectedDecoColor = colorButton.createColorData;
		userAnswers.decoColorAnswer = colorButton.createColorData.colorName;

		// changes the colors
		StartCoroutine(ChangeChildColorGrad ());
	}

	/// <summary>
	/// Over 0.5 s, each frame blends every preview image from its current color toward the selected
	/// color by `(elapsed/0.5)^2`. The last pass runs with elapsed time at or past 0.5 s, so the
	/// Lerp factor clamps to 1 and the images land exactly on the target. At 0.25 s the factor is
	/// 0.25.
	/// </summary>
	private IEnumerator ChangeChildColorGrad() {
		GameObject CreateChildrenColorPanel = GameUtils.FindDeepChild(MainPanel, "QuestChildrenColorPanel");
		GameObject CreateColorPreview = GameUtils.FindDeepChild(CreateChildrenColorPanel, "Preview");

		// changes the colors
		List<Transform>[] elemLists = new List<Transform>[3];
		for (int i = 0; i < 3; i++) {
			elemLists [i] = GameUtils.FindDeepChildren (CreateColorPreview.transform, "D" + i);
		}


		float startTime = Time.time;
		float duration = 0.5f;

		do {
			yield return null;
			float d = Mathf.Pow ((Time.time - startTime) / duration, 2);

			for (int i = 0; i < 3; i++) {
				Color color = selectedDecoColor.colors [i];
				foreach (Transform element in elemLists[i]) {
					element.GetComponent<RawImage> ().color = Color.Lerp (element.GetComponent<RawImage> ().color, color, d);
				}
			}
				
		} while (Time.time - startTime < duration);
	}

	/// <summary>
	/// Writes a chosen non-default color into up to three child materials, keeping each material's
	/// alpha. Auto-coloring is used only for a default color on a decoration marked
	/// `childAutoColor`.
	/// </summary>
	public void OnQuestChildColorDone() {
		SetState(State.ChildrenStir);

		bool needAutoColor = false;
		if (userAnswers.decoAnswer != "None") {
			var colorData = CreateData.Instance.allDecoColors[userAnswers.decoColorAnswer];
			needAutoColor = CreateData.Instance.allDecos [userAnswers.decoAnswer].childAutoColor && colorData.defaultColor;

			if (!colorData.defaultColor && slimer.childMaterials != null) {
				for (int i = 0; i < 3; i++) {
					if (slimer.childMaterials.Length <= i) {
						break;
					}

					Color c = colorData.colors [i];
					c.a = slimer.childMaterials[i].color.a;
					slimer.childMaterials [i].color = c;
				}
			}
		}

		CreateElementData child = CreateData.Instance.allDecos [userAnswers.decoAnswer];
		// 300 is the number of frames handed to `CreateChildObjects`.
		StartCoroutine(CreateChildObjectsWithAnimation (child.elementName, 300, needAutoColor, child.childOverrideSound));

	}

	/// <summary>
	/// Feeds the slimer's child-spawning iterator one step per frame while the player touches the
	/// slime, with a sound and a push for each new child. The slider shows spawned children over
	/// their expected total, and `finally` restores the settings and opens the summary if still
	/// active.
	/// </summary>
	private IEnumerator CreateChildObjectsWithAnimation(string childname, int frames, bool autoColor, bool overrideSound) {

		SetState(State.ChildrenStir);
		GameObject CreateChildrenColorPanel = GameUtils.FindDeepChild(MainPanel, "QuestChildrenColorPanel");
		CreateChildrenColorPanel.SetActive(false);

		if (childname != "None") {
			yield return null;

			SlimeData sdata = SlimeStorage.GetSlimeData(childname);
			if (autoColor) {
				sdata.ApplyChildren (this.slimer);
			}
			if (sdata.childCount > 0) {
				if (overrideSound) {
					sdata.ApplyAudio (this.slimer);
				}
				// Same lowering toward the child's speed as in `PreviewAnswer`. The settings below
				// are saved after this change, so the lowered speed is what `finally` restores.
				slimer.physicsSpeed = Mathf.Min (slimer.physicsSpeed, Mathf.Lerp (slimer.physicsSpeed, sdata.physicsSpeed, 0.7f));
			}
		}

		// play some animation
		float pitchFactor = UnityEngine.Random.Range(0.8f, 1.2f);
		slimer.audioSlimeMove.pitch *= pitchFactor;
		slimer.audioSlimeStart.pitch *= pitchFactor;
		slimer.audioSlimeStop.pitch *= pitchFactor;


		float rmc = slimer.relativeMovementConstraint;
		bool ifds = slimer.isFixedDuringSwipe;
		float ps = slimer.physicsSpeed;
		float fps = slimer.fingerPressStrength;

		try {

			// show a stir panel
			this.StirSlider.Set(0, false);
			this.InitStirPanel (true, "TextChildren");
			this.StirExamplePanel.SetActive (true);

			if (autoColor) {
				ApplyAutoColor ();
			}

			slimer.relativeMovementConstraint = 0.01f;
			slimer.fingerPressStrength = 0;
			slimer.physicsSpeed = Mathf.Max(ps, 0.38f);
			slimer.isFixedDuringSwipe = false;

			// wait until the player has begin dragging the slime
			IEnumerator it = slimer.CreateChildObjects(frames);

			float lastAudioTime = 0f;
			int curChildCount = 0;
			while (true) {

				if (slimer.childCount == 0) {
					break;
				}

				// Waits for touch, unless Left Shift is held or the quest has stopped.
				while (!slimer.IsFingerActive) {
					if (GameUtils.isEditorLeftShift || !IsActive) {
						break;
					}

					bool isFingerDown = false;
				
					foreach (var finger in Lean.LeanTouch.Fingers) {
						if (finger.Down && Slimer.IsTouchingSlime(finger)) {
							isFingerDown = true;
							break;
						}
					}

					// A finger that has just touched the slime advances the iterator `frames/40 +
					// 1` steps at once: 300/40 is 7, so 8 steps.
					if (isFingerDown) {
						// forward more owing to delay
						for (int i = 0; i <= (frames/40); i++) {
							if (!IsActive) {
								break;
							}
							it.MoveNext ();
						}
						break;
					}
					yield return null;
				}

				if (!it.MoveNext ()) {
					break;
				}
				StirExamplePanel.SetActive(false);

				if (slimer.children != null && slimer.children.Count > curChildCount) {
					var child = slimer.children[slimer.children.Count - 1];
					// A drip sound plays at most once per 1.2 s and never over one that is still
					// playing, at the newest child's position.
					if (!slimer.audioDrip.isPlaying && Time.time - lastAudioTime > 1.2f) {
						var childTransform = child.go.transform;
						Vector3 newPos = childTransform.position;
						slimer.audioDrip.transform.SetWorldPosVals (newPos.x, newPos.y);
						slimer.audioDrip.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
						slimer.audioDrip.Play ();
						lastAudioTime = Time.time;
					}

					slimer.vecData [child.v].velocity += new Vector3 (0, 0, 0.2f);
					curChildCount = slimer.children.Count;
				}

				if (slimer.children == null || slimer.ChildObjectCount == 0) {
					StirSlider.Set (0, false);
				} else {
					StirSlider.Set (slimer.children.Count / (float)slimer.ChildObjectCount, true);
				}


				// With Left Shift held, the loop skips the yield, so the whole iterator runs in
				// one frame.
				if (GameUtils.isEditorLeftShift) {
					continue; // skip immediate
				}
				// Once the quest is inactive, the yields are skipped, so the iterator is run to
				// its end within the frame before `finally`.
				if (IsActive) {
					yield return null;
				}
			}
		} finally {
			slimer.relativeMovementConstraint = rmc;
			slimer.isFixedDuringSwipe = ifds;
			slimer.physicsSpeed = ps;
			slimer.fingerPressStrength = fps;

			// hid the stir panel
			InitStirPanel(false);
			slimer.DisableFingers();

			if (IsActive) {
				ShowSummary ();
			}
		}
	}

	/// <summary>
	/// Shifts each child's hue by the same amount, so the first child takes the body's hue and the
	/// others keep their offsets from it. Saturation and value move by body*2-1: a body saturation
	/// of 0.5 leaves them unchanged, and 1 adds 1 before clamping. For example, children at hues
	/// 0.1 and 0.3 on a body at 0.9 become 0.9 and 0.1. Alpha is kept.
	/// </summary>
	private void ApplyAutoColor() {

		float baseHue = 0;
		float[] newBodyHSV = GameUtils.GetColorHSV(this.slimer.textureOverrideColor);
		Debug.Log (">>>>>>> new H: " + newBodyHSV[0] + ", S: " + newBodyHSV[1] + ", V: " + newBodyHSV[2]);
		for (int i = 0; i < this.slimer.childMaterials.Length; i++) {
			Material m = this.slimer.childMaterials[i];
			float[] childHSV = GameUtils.GetColorHSV (m.color);
			if (i == 0) {
				baseHue = childHSV [0]; 
			}
			Debug.Log (">>>>>>> child H before: " + childHSV[0] + ", S: " + childHSV[1] + ", V: " + childHSV[2]);
			// Repeat keeps the shifted hue within 0 to 1 when the sum goes past 1 or below 0.
			childHSV [0] = Mathf.Repeat(childHSV[0] - baseHue + newBodyHSV[0], 1f);
			childHSV [1] = Mathf.Clamp01(childHSV[1] + newBodyHSV[1] * 2f - 1f);
			childHSV [2] = Mathf.Clamp01(childHSV[2] + newBodyHSV[2] * 2f - 1f);
			Debug.Log (">>>>>>> child H after : " + childHSV[0] + ", S: " + childHSV[1] + ", V: " + childHSV[2]);
			var c = Color.HSVToRGB(childHSV [0], childHSV [1], childHSV [2]);
			c.a = m.color.a;
			m.color = c;
		}
	}

	protected void ShowSummary() {
		// Must run first, because the analytics event and the panel both read `results`.
		CheckResults ();

		Slimer.AnalyticsEvent ("QuestLevelDone", new Dictionary<string, object> () {
				{ "levelIndex", currentLevelIndex.ToString() },
				{ "levelName", currentLevelData.levelName },
				{ "proto", userAnswers.protoAnswer },
				{ "protoColor", userAnswers.protoColorAnswer },
				{ "deco", userAnswers.decoAnswer },
				{ "decoColor", userAnswers.decoColorAnswer },
				{ "result", results.levelName },
				{ "breakdown", results.protoAnswer + "-" + results.protoColorAnswer + "-" + results.decoAnswer + "-" + results.decoColorAnswer},
				{ "time", levelTimer }
			});

		slimer.SetViewMode (Slimer.SlimeViewMode.FullScreen);
		slimer.CreateAllChildObjects(); // to make sure we have all the children spawn on the slime
		slimer.Bowl.SetActive(false);
		SetState(State.Summary);

		GameUtils.FindDeepChild(MainPanel, "QuestSummaryPanel").GetComponent<QuestSummaryPanel>().ShowResults(this.results, levelSlimeIcon,
			currentLevelIndex+1, currentLevelData.levelName);

		// Only a full match, where every offered category is right, saves the slime and moves
		// progress forward.
		if (results.levelName == RIGHT) {
			this.SaveQuestSlime ();
			this.PromoteLevelAndUnlockRewards();
		}
	}

	/// <summary>
	/// Tags the current slime with the level's uuid and label and saves it once per level. An
	/// existing slime with that uuid is replaced only when it can be deleted; otherwise nothing is
	/// saved.
	/// </summary>
	protected void SaveQuestSlime() {

		// prepare the slime
		slimer.slimeUUID = currentLevelData.uuid;
		slimer.displayLabel = currentLevelData.levelName;

		// delete any slime with an existing UUID
		bool exists = slimer.SlimeUuidExists (slimer.slimeUUID);
		if (exists) {
			var ui = slimer.GetSlimeUIFromUuid (slimer.slimeUUID);
			if (ui.IsDeleteable) {
				slimer.DeleteSlime (ui);
				exists = false;
			}
		}

		if (!exists) {
			// prepend the level index
			string prefix = currentLevelIndex.ToString ("D5") + "_";

			slimer.InitSlimeAndSave (false, true, true, prefix);
		}
	}

	/// <summary>
	/// Unlocks the base type or the decoration, as set by the level's reward type. Only a
	/// successful unlock flags a reward screen. The stored index then wraps to 0 past the last
	/// level: with 12 levels, 11 becomes 0.
	/// </summary>
	protected void PromoteLevelAndUnlockRewards() {

		CreateElementData rewardedSlime = null;
		rewardAfterSummary = false;

		switch (this.currentLevelData.rewardType) {
		case ChallengeData.RewardType.Proto:
			rewardedSlime = CreateData.Instance.allProtos [currentLevelData.protoAnswer];
			break;
		case ChallengeData.RewardType.Deco:
			rewardedSlime = CreateData.Instance.allDecos [currentLevelData.decoAnswer];
			break;
		}
		if (rewardedSlime != null) {
			bool unlocked = rewardedSlime.QuestUnlock ();

			if (unlocked) {
				GameUtils.FindDeepChild (MainPanel, "RewardButtonIcon").GetComponent<CreateElementButton> ().SetElementData (rewardedSlime, null);
				rewardAfterSummary = true;
			}
		}

		// level the player up
		currentLevelIndex += 1;
		if (currentLevelIndex >= QuestData.Instance.levels.Count) {
			currentLevelIndex = 0;
		}
		PlayerPrefs.SetInt(CURRENT_LEVEL_KEY, currentLevelIndex);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Scores only the categories the level lets the player choose. The others get NOT_APPLICABLE
	/// and cannot fail the level. The overall outcome is RIGHT only if no offered category was
	/// wrong.
	/// </summary>
	protected void CheckResults() {
		bool ok = true;
		results = new ChallengeData ();
		if (currentLevelData.HasProtoOptions) {
			if (currentLevelData.protoAnswer == userAnswers.protoAnswer) {
				results.protoAnswer = RIGHT;
			} else {
				results.protoAnswer = WRONG;
				ok = false;
			}
		} else {
			results.protoAnswer = NOT_APPLICABLE;
		}

		if (currentLevelData.HasProtoColorOptions) {
			if (currentLevelData.protoColorAnswer == userAnswers.protoColorAnswer) {
				results.protoColorAnswer = RIGHT;
			} else {
				results.protoColorAnswer = WRONG;
				ok = false;
			}
		} else {
			results.protoColorAnswer = NOT_APPLICABLE;
		}

		if (currentLevelData.HasDecoOptions) {
			if (currentLevelData.decoAnswer == userAnswers.decoAnswer) {
				results.decoAnswer = RIGHT;
			} else {
				results.decoAnswer = WRONG;
				ok = false;
			}
		} else {
			results.decoAnswer = NOT_APPLICABLE;
		}

		if (currentLevelData.HasDecoColorOptions) {
			if (currentLevelData.decoColorAnswer == userAnswers.decoColorAnswer) {
				results.decoColorAnswer = RIGHT;
			} else {
				results.decoColorAnswer = WRONG;
				ok = false;
			}
		} else {
			results.decoColorAnswer = NOT_APPLICABLE;
		}

		results.levelName = ok ? RIGHT : WRONG;
	}

	/// <summary>
	/// The cancel event is sent before the first yield, while `state` still holds the pre-cancel
	/// value. The slime is recentred and the panel made non-interactive, and in the Area app state
	/// the graphics are disabled for three frames before the slimer reverts.
	/// </summary>
	private IEnumerator QuestFinalizeCR(bool shouldRevertState) {
		Slimer.AnalyticsEvent ("QuestCancel", new Dictionary<string, object> () {
			{ "levelIndex", currentLevelIndex.ToString() },
			{ "levelName", currentLevelData.levelName },
			{ "state", state.ToString() },
			{ "proto", userAnswers.protoAnswer },
			{ "protoColor", userAnswers.protoColorAnswer },
			{ "deco", userAnswers.decoAnswer },
			{ "decoColor", userAnswers.decoColorAnswer },
			{ "time", levelTimer }
		});

		transform.position = new Vector3 ();
		MainPanel.GetComponent<CanvasGroup> ().interactable = false;

		if (slimer.GetAppState() == AppState.Area) {
			// Mac recompiles glsl at runtime,  ignore it and restore 
			slimer.DisableSlimeGraphics ();
			yield return null;
			yield return null;
			yield return null;
		}

		// Set again here because, in the Area case, this point is reached several frames after the
		// caller's own Inactive call.
		SetState(State.Inactive);
		slimer.Bowl.SetActive(false);
		slimer.RevertToPreviousState();
	}

	public void Update() {
		timer += Time.deltaTime;
		levelTimer += Time.deltaTime;

		// kind of abusing here for quick debug
		switch (state) {
		case State.ProtoSelect:
		case State.ColorSelect:
		case State.ChildrenSelect:
			if (GameUtils.isEditorLeftControl) { // ctrl shortcut to get a summary
				// `userAnswers` now refers to the level data itself, so every category scores
				// RIGHT.
				this.userAnswers = currentLevelData;
				PreviewAnswer();
				ShowSummary();
			}
			break;

		case State.Preview:
		case State.Complete:
			UpdateSplashAnim ();
			break;
		}
	}

	/// <summary>
	/// After `SPLASH_SHOW_TIME` seconds, the splash fades linearly: timer 3.3 gives d 0.3 and alpha
	/// 0.5. Once d passes the fade time, the play button appears and `timer` restarts.
	/// </summary>
	protected void UpdateSplashAnim() {
		if (inSplash) {
			if (GameUtils.isEditorLeftShift) {
				// skip
				timer = 6f;
			}

			if (timer >= SPLASH_SHOW_TIME) {
				float d = timer - SPLASH_SHOW_TIME;

				this.QuestSplash.alpha = Mathf.Lerp (1f, 0f, d/SPLASH_FADE_OUT_TIME);

				if (d > SPLASH_FADE_OUT_TIME) {
					this.PlayButtonPanel.SetTrigger ("Appear");
					this.QuestSplash.gameObject.SetActive (false);
					inSplash = false;

					timer = 0;
				}
			}
		}
	}
		
	/// <summary>
	/// Only skips the opaque wait. The fade-out still plays in full.
	/// </summary>
	public void SkipSplash() {
		if (inSplash && timer < SPLASH_SHOW_TIME) {
			timer = SPLASH_SHOW_TIME;
		}
	}
		
	/// <summary>
	/// The reported "time" is the seconds spent in the state being left. No event is sent when
	/// leaving Inactive.
	/// </summary>
	protected void SetState(State state) {
		// Setting the same state again neither sends an event nor resets `timer`.
		if (state != this.state) {
			if (this.state != State.Inactive) {
				Slimer.AnalyticsEvent ("QuestStateChange", new Dictionary<string, object> () {
					{ "endState", this.state.ToString() },
					{ "startState", state.ToString() },
					{ "time", timer }
				});
			}
			timer = 0;
		}

		this.state = state;

		MainPanel.SetActive(state != State.Inactive);

		// The stir panel and the sub-panels are forced closed only on Inactive. During play, the
		// stir coroutines manage the stir panel through `InitStirPanel`.
		if (state == State.Inactive) {
			GameUtils.FindDeepChild (MainPanel, "QuestChildrenColorPanel").SetActive (false);
			GameUtils.FindDeepChild (MainPanel, "QuestCancelPanel").SetActive (false);
		 	GameUtils.FindDeepChild (MainPanel, "StirSlimePanel").SetActive (false);
		}
		// Closed on every call, which also makes `TipShowCR` and `HideTipTimer` stop at their
		// `activeSelf` checks.
		GameUtils.FindDeepChild (MainPanel, "QuestTipPanel").SetActive (false);
		GameUtils.FindDeepChild (MainPanel, "ChallengePreviewPanel").SetActive(state == State.Preview);
		GameUtils.FindDeepChild (MainPanel, "QuestProtoPanel").SetActive (state == State.ProtoSelect);
		GameUtils.FindDeepChild (MainPanel, "QuestColorPanel").SetActive (state == State.ColorSelect);
		GameUtils.FindDeepChild (MainPanel, "QuestChildrenPanel").SetActive (state == State.ChildrenSelect);
		// The decoration color panel is opened by `OnQuestChildren` while in ChildrenSelect, and
		// any other state closes it.
		if (state != State.ChildrenSelect) {
			GameUtils.FindDeepChild(MainPanel, "QuestChildrenColorPanel").SetActive(false);
		}
		GameUtils.FindDeepChild (MainPanel, "QuestSummaryPanel").SetActive(state == State.Summary);
		GameUtils.FindDeepChild (MainPanel, "QuestCompletePanel").gameObject.SetActive(state == State.Complete);
		GameUtils.FindDeepChild (MainPanel, "QuestRewardPanel").SetActive(state == State.Reward);

		switch (state) {
		case State.ProtoSelect:
		case State.ColorSelect:
		case State.ChildrenSelect:
			GameUtils.FindDeepChild (MainPanel, "GameTipButtonPanel").SetActive (true);
			break;
		default:
			GameUtils.FindDeepChild (MainPanel, "GameTipButtonPanel").SetActive (false);
			break;
		}

	}

	/// <summary>
	/// Shows or hides the stir panel, and under "Titles" activates only the child whose name equals
	/// `titleObjName`.
	/// </summary>
	private void InitStirPanel(bool isActive, string titleObjName = "") {
		GameObject StirSlimePanel = GameUtils.FindDeepChild(MainPanel, "StirSlimePanel");

		StirSlimePanel.SetActive(isActive);
		Transform Titles = GameUtils.FindDeepChild(StirSlimePanel.transform, "Titles");
		foreach (Transform t in Titles) {
			t.gameObject.SetActive(t.name == titleObjName);
		}
	}

	/// <summary>
	/// Clones the template button once per data entry under the template's own parent, then
	/// destroys the template. The next three methods do the same for the other button types.
	/// </summary>
	protected void PopulateProtoButtons() {
		List<CreateElementData> protos = CreateData.Instance.protos;

		GameObject QuestProtoButtonBase = GameUtils.FindDeepChild (MainPanel, "QuestProtoButtonBase");

		foreach (var proto in protos) {
			GameObject newButton = Instantiate<GameObject>(QuestProtoButtonBase, QuestProtoButtonBase.transform.parent);
			newButton.GetComponent<CreateElementButton>().SetElementData(proto, "QuestProtoButton");
		}

		Destroy (QuestProtoButtonBase);
	}

	protected void PopulateProtoColorButtons() {
		List<CreateColorData> protoColors = CreateData.Instance.protoColors;

		GameObject QuestProtoColorButtonBase = GameUtils.FindDeepChild (MainPanel, "QuestProtoColorButtonBase");

		foreach (var color in protoColors) {
			GameObject newButton = Instantiate<GameObject>(QuestProtoColorButtonBase, QuestProtoColorButtonBase.transform.parent);
			newButton.GetComponent<CreateElementButton>().SetColorData(color, "QuestProtoColorButton");
		}

		Destroy (QuestProtoColorButtonBase);
	}

	protected void PopulateDecoButtons() {
		List<CreateElementData> decos = CreateData.Instance.decos;

		GameObject QuestDecoButtonBase = GameUtils.FindDeepChild (MainPanel, "QuestDecoButtonBase");

		foreach (var deco in decos) {
			GameObject newButton = Instantiate<GameObject>(QuestDecoButtonBase, QuestDecoButtonBase.transform.parent);
			newButton.GetComponent<CreateElementButton>().SetElementData(deco, "QuestDecoButton");
		}

		Destroy (QuestDecoButtonBase);
	}

	protected void PopulateDecoColorButtons() {
		List<CreateColorData> decoColors = CreateData.Instance.decoColors;

		GameObject QuestDecoColorButtonBase = GameUtils.FindDeepChild (MainPanel, "QuestDecoColorButtonBase");

		foreach (var color in decoColors) {
			GameObject newButton = Instantiate<GameObject>(QuestDecoColorButtonBase, QuestDecoColorButtonBase.transform.parent);
			newButton.GetComponent<CreateElementButton>().SetColorData(color, "QuestDecoColorButton");
		}

		Destroy (QuestDecoColorButtonBase);
	}

	/// <summary>
	/// Nests a copy of each preview element inside itself, stretched to fill its parent, with no
	/// shadow or outline. Copies are parented under their source and not under PreviewDecos, so the
	/// loop visits only the original children.
	/// </summary>
	protected void DuplicateDecoPreviews() {
		GameObject previewDecos = GameUtils.FindDeepChild (MainPanel, "PreviewDecos");
		foreach (Transform t in previewDecos.transform) {
			GameObject newDeco = Instantiate<GameObject>(t.gameObject);
			// The copy keeps its source's name, so the `"D"+i` lookups find both the original and
			// the copy and tint them together.
			newDeco.name = t.name;

			// set parent, zero-out any transformation
			RectTransform tn = newDeco.GetComponent<RectTransform>();
			tn.SetParent (t, false);
			tn.localRotation = Quaternion.identity;
			tn.localScale = Vector3.one;
			// Anchors at 0 and 1 with zero offsets make the copy fill its parent's rectangle
			// exactly.
			tn.anchorMax = Vector2.one;
			tn.anchorMin = Vector2.zero;
			tn.offsetMin = Vector2.zero;
			tn.offsetMax = Vector2.zero;

			Destroy (newDeco.GetComponent<Shadow> ());
			Destroy (newDeco.GetComponent<Outline> ());
		}
	}

}
