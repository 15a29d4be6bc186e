/*
 * Turns the slime into a monster with cloned eyes and a mouth attached to mesh vertices, then
 * reacts to touch. A long drag or a tap plays a sound and opens the mouth, and five seconds
 * without touch plays a yawn. Init starts the loop on the Slimer, and OnClose ends it by clearing
 * isActive.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MonsterSlime : MonoBehaviour {
	bool isActive;

	GameObject MainPanel;
	GameObject MonsterEye;
	GameObject MonsterMouth;
	GameObject Eye1;
	GameObject Eye2;
	GameObject Mouth;
	Slimer slimer;
	float paintHue;

	public AudioSource audioStretch;
	public AudioSource audioYawn;
	public AudioSource audioOuch;

	void Awake () {
		Transform canvas = GameObject.Find ("Canvas").transform;

		// The templates are found by name, so they must be active in the scene at Awake; they are
		// then hidden, and Clone re-enables each copy.
		MonsterEye = GameObject.Find ("MonsterEye");
		MonsterEye.SetActive (false);
		MonsterMouth = GameObject.Find ("MonsterMouth");
		MonsterMouth.SetActive (false);

		MainPanel = GameUtils.FindDeepChild (canvas, "MonsterPanel").gameObject;
		MainPanel.SetActive (false);
	}

	void Start () {
		slimer = GetComponent<Slimer> ();
	}

	public void Init () {
		Application.targetFrameRate = 30;

		slimer.EnableSlimeGraphics ();
		slimer.ChangeSlime ("__monster");

		CreateChildObjects ();
		slimer.DisableMainUI ();
		isActive = true;
		MainPanel.SetActive (true);
		// Started on the Slimer's component, so the coroutine runs on that object.
		slimer.StartCoroutine (RunAnimation ());
	}

	public void OnClose () {
		isActive = false;
		MainPanel.SetActive (false);
		slimer.ChangeToSavedSlime ();
    }

	IEnumerator RunAnimation () {
		float lastTouch = Time.time;
		try {
			while (isActive) {
				bool isStretch = false;
				bool isTap = false;
				bool isYawn = false;
				foreach (Lean.LeanFinger finger in Lean.LeanTouch.Fingers) {
					if (!Slimer.IsTouchingSlime (finger)) {
						continue;
					}
					// A stretch is a drag more than a fifth of the screen width from where the
					// touch began.
					if ((finger.StartScreenPosition - finger.ScreenPosition).magnitude > Screen.width * 0.2f) {
						isStretch = true;
					}
					if (finger.Tap) {
						isTap = true;
					}
					lastTouch = Time.time;
				}
				if (Time.time - lastTouch > 5) {
					isYawn = true;
				}
				if (isStretch && PlayAudio (audioStretch)) {
					Mouth.GetComponent<Animator> ().SetTrigger ("Open");
				}
				if (isTap && PlayAudio (audioOuch)) {
					Mouth.GetComponent<Animator> ().SetTrigger ("Open");
				}
				// The idle timer restarts even when the yawn is skipped because the clip is still
				// playing, so the next try comes five seconds later.
				if (isYawn) {
					lastTouch = Time.time;
					if (PlayAudio (audioYawn)) {
						Mouth.GetComponent<Animator> ().SetTrigger ("Open");
					}
				}
				yield return null;
			}
		} finally {
			slimer.DisableFingers ();
		}
	}

	/// <summary>
	/// Starts the clip only when it is idle, at a random pitch between 1.4 and 1.8, and reports
	/// whether it started, so the mouth opens once per sound.
	/// </summary>
	bool PlayAudio (AudioSource audio) {
		if (!audio.isPlaying) {
			audio.pitch = UnityEngine.Random.Range (1.4f, 1.8f);
			audio.Play ();
			return true;
		}
		return false;
	}

    public void CreateChildObjects () {
		// Existing children are destroyed first, so a repeated Init leaves no old eyes behind.
		if (slimer.children != null) {
			foreach (ChildSlime child in slimer.children) {
				child.Destroy ();
			}
			slimer.children.Clear ();
		}
		List<ChildSlime> children = new List<ChildSlime> (3);
		// Eyes sit xmax/10 columns either side of the middle on row ymax/3, and the mouth is
		// centred on row ymax/4. With an xmax of 30, each eye is three columns from the centre.
		int i1 = slimer.vi (slimer.xmid + slimer.xmax / 10, slimer.ymax / 3);
		int i2 = slimer.vi (slimer.xmid - slimer.xmax / 10, slimer.ymax / 3);
		int i3 = slimer.vi (slimer.xmid, slimer.ymax / 4);
		Eye1 = Clone (MonsterEye);
		Eye2 = Clone (MonsterEye);
		Mouth = Clone(MonsterMouth);
		children.Add (CreateChild (Eye1, i1, 1.0f, -0.7f, 0));
		// The second eye is the same template turned 180 degrees and set at a slightly different
		// depth.
		children.Add (CreateChild (Eye2, i2, 1.0f, -0.8f, 180));
		children.Add (CreateChild (Mouth, i3, 1.0f, -0.52f, 0));

		slimer.children = children;

		Resources.UnloadUnusedAssets ();
	}

	ChildSlime CreateChild (GameObject obj, int ix, float scale, float zdelta, float zrotation) {
		ChildSlime child = new ChildSlime (obj, ix, slimer.xmax, scale, false, zdelta, zrotation);
		// Positions the child from the Slimer's current newPos as soon as it is made.
		child.Update (slimer.newPos);
		return child;
	}

	GameObject Clone (GameObject obj) {
		// Copies are parented under SlimeChildren and activated, since the templates were hidden
		// in Awake.
		GameObject child = Instantiate (obj, slimer.SlimeChildren.transform);
		child.SetActive (true);
		return child;
	}
}
