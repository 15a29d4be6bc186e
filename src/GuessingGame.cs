/*
 * Runs a timed "guess the color" round on the slime. Init picks a correct swatch and a
 * non-adjacent wrong one from a hidden palette, wires the answer buttons, puts a readable cutout
 * texture on the slime and shows the guess panel. A button press records the result, charges a
 * guess against a 20-minute refill clock kept in player prefs, and starts a coroutine. In that
 * coroutine, stirring paints the texture white and then toward the answer hue, and an automatic
 * inward spiral then reveals the result. OnGuessFinalize, which the Slimer also holds, closes the
 * round, and the coroutine stops once isGuessActive goes false.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class GuessingGame : MonoBehaviour {
	/// <summary>
	/// At most one guess can be banked, so waiting longer than one refill period saves nothing
	/// extra.
	/// </summary>
	const int MAX_AVAILABLE_GUESSES = 1;
	const int GUESS_MINUTES = 20;

	Slimer slimer;

	GameObject MainPanel;
	GameObject StirExamplePanel;
	Transform GuessColorOptions;
	Slider ProgressSlider;
	/// <summary>
	/// Set only after Init passes its texture checks and cleared by OnGuessFinalize; the stirring
	/// coroutine polls it every frame.
	/// </summary>
	bool isGuessActive;
	/// <summary>
	/// "init" until a button is pressed, then "correct" or "wrong"; the cancel and done analytics
	/// report it.
	/// </summary>
	string guessStatus;

	void Awake () {
		Transform canvas = GameObject.Find ("Canvas").transform;
		MainPanel = GameUtils.FindDeepChild (canvas, "GuessPanel").gameObject;
		MainPanel.SetActive (false);

		// The palette stays hidden; its child Images only supply the colors and names offered in
		// each round.
		GuessColorOptions = GameUtils.FindDeepChild (canvas, "GuessColorOptions");
		GuessColorOptions.gameObject.SetActive (false);

		ProgressSlider = GameUtils.FindDeepChild (MainPanel, "ProgressSlider").GetComponent<Slider> ();
		StirExamplePanel = GameUtils.FindDeepChild (MainPanel, "StirExamplePanel");
	}

	void Start () {
		slimer = GetComponent<Slimer> ();
		// Registered so the Slimer can end this round the same way the panel buttons do.
		slimer.RegisterActivityFinalization (OnGuessFinalize);
	}

	public void Init () {
		guessStatus = "init";

		slimer.EnableSlimeGraphics ();

		string[] slimes = new string[] { "__guess" };
		AppTimer.Instance.Start (TimerSection.challengeTime);

		int correctIx = UnityEngine.Random.Range (0, GuessColorOptions.childCount);
		// The wrong index is drawn from childCount-3 values and shifted past the correct swatch
		// and its neighbours. With 8 swatches and correctIx 3, ix 0–1 stays and 2–4 becomes 5–7,
		// so 2, 3 and 4 are never picked; correctIx 0 gives 2–6 and correctIx 7 gives 1–5.
		int ix = UnityEngine.Random.Range (0, GuessColorOptions.childCount - 3);
		if (correctIx == GuessColorOptions.childCount - 1) {
			ix++;
		} else if (correctIx == 0) {
			ix += 2;
		} else if (ix >= correctIx - 1) {
			ix += 3;
		}
		Image imageCorrect = GuessColorOptions.GetChild (correctIx).GetComponent<Image> ();
		Image imageWrong = GuessColorOptions.GetChild (ix).GetComponent<Image> ();

		Transform optionsPanel = GameUtils.FindDeepChild (MainPanel, "GuessColors").transform;
		// correctIx is reused to choose which button slot, 0 or 1, holds the right answer; slots
		// are counted by child position even when a child has no Button.
		correctIx = UnityEngine.Random.Range (0, 2);
		for (int i = 0; i < optionsPanel.transform.childCount; i++) {
			Button button = optionsPanel.transform.GetChild (i).GetComponent<Button> ();
			if (button == null) {
				continue;
			}
			// Removing earlier listeners keeps repeated rounds from stacking several OnGuessMade
			// calls on one press.
			button.onClick.RemoveAllListeners ();

			// Every slot but correctIx gets the wrong swatch; imageGuess is declared inside the
			// loop, so each listener captures its own image.
			Image imageGuess = (i == correctIx) ? imageCorrect : imageWrong;
			button.interactable = true;
			button.onClick.AddListener (() => OnGuessMade (imageCorrect, imageGuess));
			GameUtils.FindDeepChild (button.transform, "Color").GetComponent<Image> ().color = imageGuess.color;
			GameUtils.FindDeepChild (button.transform, "Text").GetComponent<Text> ().text = imageGuess.name;
		}

		slimer.ChangeSlime (slimes [UnityEngine.Random.Range (0, slimes.Length)]);
		Renderer rend = GetComponent<Renderer> ();
		// A failed check logs and returns before the round is marked active, so the panel stays
		// hidden and OnGuessFinalize does nothing.
		if (rend.materials.Length != 1) {
			Debug.LogError ("Expected material count is 1");
			return;
		}
		if (rend.material.mainTexture == null) {
			Debug.LogError ("Missing texture");
			return;
		} else if (rend.material.mainTexture.width != Slimer.TEXTURE_SIZE || rend.material.mainTexture.height != Slimer.TEXTURE_SIZE) {
			Debug.LogError ("Expected main texture dimensions are 512x512");
			return;
		}
		// The copy gets the readable GuessTheColor texture scaled to 256x256, the same size as the
		// answer buffer in GuessSlimeAnimation, which indexes both with one pixel index.
		Material mat = Instantiate (rend.material);
		mat.name = "GuessMaterial";
		mat.SetOverrideTag ("RenderType", "TransparentCutout");
		mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
		mat.mainTextureOffset = Vector2.zero;
		mat.mainTextureScale = Vector2.one;
		Texture2D user = GameUtils.TextureToReadable (Resources.Load ("Textures/GuessTheColor") as Texture);
		user.name = "__user";
		TextureScaler.scale (user, 256, 256, false);
		mat.mainTexture = user;
		rend.material = mat;

		slimer.Bowl.SetActive (true);
		Application.targetFrameRate = 30;
		isGuessActive = true;
		slimer.DisableMainUI ();
		slimer.SetViewMode (Slimer.SlimeViewMode.CircleBowl);
		MainPanel.SetActive (true);
		GameUtils.FindDeepChild (MainPanel, "GuessColorStartPanel").SetActive (true);
		GameUtils.FindDeepChild (MainPanel, "StirSlimePanel").SetActive (false);
		GameUtils.FindDeepChild (MainPanel, "GuessCorrectPanel").SetActive (false);
		GameUtils.FindDeepChild (MainPanel, "GuessWrongPanel").SetActive (false);

		// Read before any guess is charged, so this measures the gap since the stored guess time.
		TimeSpan deltaTime = DateTime.UtcNow.Subtract (LastGuessTime);
		Slimer.AnalyticsEvent ("GuessStart", new Dictionary<string, object> {
			{ "MinutesSinceLast", deltaTime.TotalMinutes },
		});
	}

	public void OnGuessMade (Image imageCorrect, Image imageGuess) {
		Transform optionsPanel = GameUtils.FindDeepChild (MainPanel, "GuessColors").transform;
		for (int i = 0; i < optionsPanel.transform.childCount; i++) {
			Button button = optionsPanel.transform.GetChild (i).GetComponent<Button> ();
			if (button == null) {
				continue;
			}
			// Disabling every answer button limits each round to one guess.
			button.interactable = false;
		}

		GameUtils.FindDeepChild (MainPanel, "GuessedColor").GetComponent<Image> ().color = imageGuess.color;

		float hue = GameUtils.GetColorHue (imageCorrect.color);
		float guessHue = GameUtils.GetColorHue (imageGuess.color);
		// Exact equality of the two hues decides the result; OnGuessDiscovered repeats the same
		// test to pick its panel.
		guessStatus = hue == guessHue ? "correct" : "wrong";

		// The guess is charged as soon as it is made, before the reveal animation runs.
		ChargeGuess();

		StartCoroutine (GuessSlimeAnimation (hue, guessHue));
	}

	DateTime LastGuessTime {
		get {
			// With no saved value this reads as one day ago, which yields a full guess. The next
			// guess becomes due GUESS_MINUTES after this time.
			return GameUtils.GetPrefsDate ("LastChallengeTime", DateTime.UtcNow.AddDays (-1.0));
		}
		set {
			GameUtils.SetPrefsDate ("LastChallengeTime", value);
		}
	}

	public int GetAvailableGuessCount () {
		DateTime now = DateTime.UtcNow;
		// 45 minutes gives 45/20 = 2, clamped to 1; 15 minutes gives 0; a time in the future gives
		// a negative count, clamped to 0.
		int deltaMinutes = (int)(now - LastGuessTime).TotalMinutes;
		return Mathf.Clamp (deltaMinutes / GUESS_MINUTES, 0, MAX_AVAILABLE_GUESSES);
	}

	public int GetSecondsToNextGuess () {
		// Seconds until LastGuessTime plus 20 minutes: 5 minutes after a charge this is -300 +
		// 1200 = 900, and once the guess is due it clamps to 0.
		int seconds = (int)(LastGuessTime - DateTime.UtcNow).TotalSeconds + GUESS_MINUTES * 60;
		return Mathf.Clamp (seconds, 0, GUESS_MINUTES * 60);
	}

	public void CreditGuess () {
		// Moving the time back one period makes the next guess due 20 minutes sooner; from 5
		// minutes after a charge it becomes 25 minutes ago, so one guess is available.
		LastGuessTime = LastGuessTime.AddMinutes (-GUESS_MINUTES);
	}

	void ChargeGuess () {
		DateTime now = DateTime.UtcNow;
		DateTime lastGuessTime = LastGuessTime;
		// The stored time is first raised to no earlier than one period ago, which drops surplus
		// waiting, and then pushed forward one period. A day-old time becomes now, and a time 5
		// minutes ago becomes 15 minutes ahead.
		DateTime minGuessTime = now.AddMinutes (-GUESS_MINUTES);
		LastGuessTime = (lastGuessTime < minGuessTime ? minGuessTime : lastGuessTime).AddMinutes (GUESS_MINUTES);
	}

	public void OnGuessDiscovered (float hue, float guessHue) {
		GameUtils.FindDeepChild (MainPanel, "StirSlimePanel").SetActive (false);
		if (hue == guessHue) {
			GameUtils.FindDeepChild (MainPanel, "GuessCorrectPanel").SetActive (true);
		} else {
			GameUtils.FindDeepChild (MainPanel, "GuessWrongPanel").SetActive (true);
		}
	}

	public void OnGuessCancel () {
		// Analytics and FunShow run even if the round was already finalized.
		OnGuessFinalize ();
		Slimer.AnalyticsEvent ("GuessCancel", new Dictionary<string, object> {
			{ "guessStatus", guessStatus },
		});
		slimer.FunShow ();
	}

	public void OnGuessDone () {
		OnGuessFinalize ();
		Slimer.AnalyticsEvent ("GuessDone", new Dictionary<string, object> {
			{ "guessStatus", guessStatus },
		});
		slimer.FunShow ();
	}

	bool OnGuessFinalize () {
		// Returns false when no round is active, so calls from the buttons and from the Slimer
		// close a round only once.
		if (!isGuessActive) {
			return false;
		}

		isGuessActive = false;
		MainPanel.SetActive (false);
		slimer.Bowl.SetActive (false);

		return true;
	}

	/// <summary>
	/// Number of frames in the automatic reveal spiral.
	/// </summary>
	const float MAX_SPIRAL_FRAMES = 145.0f;
	/// <summary>
	/// Seconds of stirring before painting starts; FADE_DURATION is the stirring time over which
	/// the color reveal runs.
	/// </summary>
	const float INIT_DURATION = 5.0f;
	const float FADE_DURATION = 10.0f;
	/// <summary>
	/// Brush radius in texture pixels; FADE_RADIUS is 15, so SQR_FADE_RADIUS is 225.
	/// </summary>
	const int RADIUS = 25;
	const int FADE_RADIUS = (int)(RADIUS * 0.6f);
	const int SQR_FADE_RADIUS = FADE_RADIUS * FADE_RADIUS;

	IEnumerator GuessSlimeAnimation (float hue, float guessHue) {
		float rmc = slimer.relativeMovementConstraint;
		float ps = slimer.physicsSpeed;
		bool ifds = slimer.isFixedDuringSwipe;
		// The finally block puts the Slimer's settings back and releases fingers once the loop
		// ends, including the early exit when the round is finalized.
		try {
			// SETTINGS
			slimer.relativeMovementConstraint = 0.04f;
			slimer.isFixedDuringSwipe = false;
			slimer.physicsSpeed = Mathf.Max (ps, 0.38f);

			GameUtils.FindDeepChild (MainPanel, "StirSlimePanel").SetActive (true);
			GameUtils.FindDeepChild (MainPanel, "GuessColorStartPanel").SetActive (false);
			ProgressSlider.value = 0.0f;
			StirExamplePanel.SetActive (true);

			// A square texture filled with the answer hue, scaled to 256x256 so that finalPixels
			// lines up pixel for pixel with the guess texture.
			Texture2D finalTx = new Texture2D (Slimer.TEXTURE_SIZE, Slimer.TEXTURE_SIZE, TextureFormat.ARGB32, false);
			Color[] finalPixels = new Color[slimer.defaultHSVs.Length];
			slimer.ChangeArrayHueSaturation (finalPixels, hue, 0.0f, 0.0f);
			finalTx.SetPixels (finalPixels);
			TextureScaler.scale (finalTx, 256, 256, false);
			finalPixels = finalTx.GetPixels ();
			Renderer rend = GetComponent<Renderer> ();

			// The readable texture installed by Init; its pixels are edited in place and uploaded
			// again on each painted frame.
			Texture2D guessTx = (Texture2D)rend.material.mainTexture;
			Color[] pixels = guessTx.GetPixels ();
			int txWidth = guessTx.width;
			int txHeight = guessTx.height;

			// t is stirring time, not wall time: it advances only on frames with a moving finger,
			// or on idle frames after 90% progress.
			float t = 0.0f;
			int frame = 0;
			while (frame < MAX_SPIRAL_FRAMES) {
				if (!isGuessActive) {
					break;
				}
				// Jumps 5 seconds per frame while left shift is held in the editor.
				if (GameUtils.isEditorLeftShift) {
					t += 5.0f;
				}
				Lean.LeanFinger finger = null;
				// Until t reaches 16 seconds the user stirs, and only a touch on the slime that
				// moved this frame counts.
				if (t < INIT_DURATION + FADE_DURATION + 1.0f) {
					if (Lean.LeanTouch.Fingers.Count > 0 && Slimer.IsTouchingSlime (Lean.LeanTouch.Fingers [0])) {
						finger = Lean.LeanTouch.Fingers [0];
						if (finger.DeltaScreenPosition.magnitude == 0.0f) {
							finger = null;
						}
					}
				} else if (frame < MAX_SPIRAL_FRAMES) {
					// frame is 0 only on the first spiral step, so the result panel is shown once.
					if (frame == 0) {
						OnGuessDiscovered (hue, guessHue);
					}
					finger = new Lean.LeanFinger ();
					// spiralR runs from 144 down to 0. The radius is (spiralR/145)^0.7 times half
					// the screen width and the angle is (spiralR/145)^0.3 times 16π, so the path
					// makes about eight turns and ends at the screen centre. The first point sits
					// at about 0.995 of half the width.
					float spiralR = MAX_SPIRAL_FRAMES - 1.0f - frame;
					float rR = Mathf.Pow (spiralR / MAX_SPIRAL_FRAMES, 0.7f) * Screen.width * 0.5f;
					float tR = Mathf.Pow (spiralR / MAX_SPIRAL_FRAMES, 0.3f) * 8 * Mathf.PI * 2.0f;
					finger.ScreenPosition = new Vector2 (
						Screen.width / 2f + Mathf.Cos (tR) * rR,
						Screen.height / 2f + Mathf.Sin (tR) * rR
					);
					frame++;
				}
				// Mapping the touch into the mesh's local bounds gives xr and yr, roughly 0 to 1
				// across the slime; both the physics push and the texture brush use them.
				if (finger != null) {
					StirExamplePanel.SetActive (false);
					float dist = Vector3.Distance (transform.position, UnityEngine.Camera.main.transform.position);
					Vector3 localPos = transform.InverseTransformPoint (finger.GetWorldPosition (dist));
					localPos.z = 0.0f;
					float xr = (localPos.x - slimer.mesh.bounds.min.x) / slimer.mesh.bounds.size.x;
					float yr = (localPos.y - slimer.mesh.bounds.min.y) / slimer.mesh.bounds.size.y;
					// frame is already incremented on spiral steps, so only the automatic spiral
					// pushes the mesh; user stirring skips this block.
					if (frame > 0) {
						// Subtracting ld pushes vertices toward the slime centre and back along z.
						// The grid index is clamped to 1..max-2 so the 3x3 neighbourhood stays
						// inside the grid. The weights are 1 at the centre, 1/2 at the edges and
						// about 0.41 at the corners.
						Vector3 ld = new Vector3 (xr - 0.5f, yr - 0.5f, 1.2f) * 0.3f;
						int xi = Mathf.Clamp (Mathf.RoundToInt (xr * (slimer.xmax - 1)), 1, slimer.xmax - 2);
						int yi = Mathf.Clamp (Mathf.RoundToInt (yr * (slimer.ymax - 1)), 1, slimer.ymax - 2);
						for (int y = -1; y <= 1; y++) {
							for (int x = -1; x <= 1; x++) {
								slimer.vecData [slimer.vi (xi + x, yi + y)].velocity -= ld / (1 + Mathf.Sqrt (x * x + y * y));
							}
						}
					}
					int xt = Mathf.RoundToInt ((txWidth - 1) * xr);
					int yt = Mathf.RoundToInt ((txHeight - 1) * yr);
					Vector3 worldDelta = finger.GetDeltaWorldPosition (0.0f, null);
					Vector3 delta = worldDelta.normalized * 4.0f;
					delta.z = 0.0f;
					// Nothing is painted during the first 5 seconds of stirring.
					if (t > INIT_DURATION) {
						int xmax = Mathf.Min(txWidth, xt + RADIUS + 1);
						int ymax = Mathf.Min(txHeight, yt + RADIUS + 1);
						for (int y = Mathf.Max (0, yt - RADIUS); y < ymax; y++) {
							for (int x = Mathf.Max (0, xt - RADIUS); x < xmax; x++) {
								// sqrD2 is R² minus the squared distance, and a negative value
								// means outside the circle. Above 225, within 20 pixels, the blend
								// is full; across the outer 5-pixel ring it falls linearly to 0,
								// and it is capped at 0.6 during user stirring.
								int sqrD2 = RADIUS * RADIUS - (x - xt) * (x - xt) - (y - yt) * (y - yt);
								if (sqrD2 < 0) {
									continue;
								}
								int pi = x + y * txWidth;
								float colorFadeA;
								if (frame == 0) {
									colorFadeA = sqrD2 > SQR_FADE_RADIUS ? 1.0f : (0.6f * sqrD2) / SQR_FADE_RADIUS;
								} else {
									colorFadeA = sqrD2 > SQR_FADE_RADIUS ? 1.0f : (float)sqrD2 / SQR_FADE_RADIUS;
								}
								// a stays 0 until t passes about 13.3 s, then rises to 1 at 15 s.
								// The target color is 1-(1-final)·a, so the brush paints white
								// first and then tints toward the answer; at t = 14, a = 0.4.
								// Alpha is left unchanged.
								float a = Mathf.Max (0.0f, Mathf.Clamp ((t - INIT_DURATION) / FADE_DURATION, 0.0f, 1.0f) * 6 - 5);
								pixels [pi].r = pixels [pi].r * (1 - colorFadeA) + (1.0f - (1.0f - finalPixels [pi].r) * a) * colorFadeA;
								pixels [pi].g = pixels [pi].g * (1 - colorFadeA) + (1.0f - (1.0f - finalPixels [pi].g) * a) * colorFadeA;
								pixels [pi].b = pixels [pi].b * (1 - colorFadeA) + (1.0f - (1.0f - finalPixels [pi].b) * a) * colorFadeA;
							}
						}
					}
					t += Time.deltaTime;
					guessTx.SetPixels (pixels);
					guessTx.Apply ();
				} else {
					// Once progress passes 90% (13.5 s), time keeps running without touch, so the
					// spiral starts by itself at 16 seconds.
					if (t / (INIT_DURATION + FADE_DURATION) > 0.9f) {
						t += Time.deltaTime;
					}
				}

				// t keeps growing past 15 s, so this ratio exceeds 1 near the end of stirring.
				ProgressSlider.value = t / (INIT_DURATION + FADE_DURATION);

				yield return null;
			}
		} finally {
			slimer.relativeMovementConstraint = rmc;
			slimer.isFixedDuringSwipe = ifds;
			slimer.physicsSpeed = ps;
			slimer.DisableFingers ();
		}
	}
}
