/*
 * Describes one creator element. Its quest unlock state is kept in PlayerPrefs under
 * "QuestUnlocked." plus the element name, so it persists across runs, and elements with the same
 * name share it.
 */
using System;
using UnityEngine;

[Serializable]
public class CreateElementData {
	public string elementName;
	public string buttonLabel;
	public Color color;
	public int lockMinutes;
	public bool showNewBannerUntilUsed;
	// quest level whose completion unlocks the element, -1 for none
	public int questLevelUnlocking = -1;
	public bool childOverrideSound;
	public bool childAutoColor;
	public bool childSingleColor;

	private string QuestUnlockKey {
		get { return "QuestUnlocked." + elementName; }
	}

	private bool IsQuestUnlocked {
		get { return PlayerPrefs.GetInt(QuestUnlockKey, 0) == 1; }
	}

	public bool IsLockedByQuest {
		// With questLevelUnlocking at -1, IsLockedByQuest and IsUnlockedByQuest are both false.
		get { return questLevelUnlocking >= 0 && !IsQuestUnlocked; }
	}

	public bool IsUnlockedByQuest {
		get { return questLevelUnlocking >= 0 && IsQuestUnlocked; }
	}

	// true only when this call unlocked it
	public bool QuestUnlock() {
		if (IsQuestUnlocked) {
			return false;
		}
		PlayerPrefs.SetInt(QuestUnlockKey, 1);
		return true;
	}
}
