/*
 * Fills a level summary panel from a ChallengeData that holds results rather than answers. Each
 * step field is compared with QuestManager's markers to show the step with its Right or Wrong
 * mark, or to hide it. The levelName field carries the overall result, which chooses between the
 * Continue and Retry buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestSummaryPanel : MonoBehaviour {
	public void ShowResults(ChallengeData results, Texture2D icon, int levelNumber, string levelName) {
		Find("LevelNumber").GetComponent<Text>().text = "Level " + levelNumber;
		Find("LevelName").GetComponent<Text>().text = levelName;
		Find("SlimeIcon").GetComponent<RawImage>().texture = icon;

		ShowStep("ProtoResult", results.protoAnswer);
		ShowStep("ProtoColorResult", results.protoColorAnswer);
		ShowStep("DecoResult", results.decoAnswer);
		ShowStep("DecoColorResult", results.decoColorAnswer);

		bool right = results.levelName == QuestManager.RIGHT;
		Find("ContinueButton").SetActive(right);
		Find("RetryButton").SetActive(!right);
	}

	private void ShowStep(string stepName, string result) {
		var step = Find(stepName);
		// A step marked not applicable is hidden entirely; otherwise exactly one of its marks
		// shows for a Right or Wrong result.
		step.SetActive(result != QuestManager.NOT_APPLICABLE);
		GameUtils.FindDeepChild(step, "Right").SetActive(result == QuestManager.RIGHT);
		GameUtils.FindDeepChild(step, "Wrong").SetActive(result == QuestManager.WRONG);
	}

	private GameObject Find(string childName) {
		return GameUtils.FindDeepChild(gameObject, childName);
	}
}
