/*
 * Loads the ordered quest level list once, from the Resources asset Data/QuestData, and keeps it
 * on the lazily created Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class QuestData {
	// the last entry is the Complete screen
	public List<ChallengeData> levels = new List<ChallengeData>();

	private static QuestData instance;
	public static QuestData Instance {
		get {
			if (instance == null) {
				instance = JsonUtility.FromJson<QuestData>(Resources.Load<TextAsset>("Data/QuestData").text);
			}
			return instance;
		}
	}
}
