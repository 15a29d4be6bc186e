/*
 * FixList lines up each active child of the content side by side from the left edge, with spacing
 * between them. It then sets the content's width to their total and scrolls back to the start.
 */
using UnityEngine;
using UnityEngine.UI;

// Lays the active items of a horizontal scroll list out in a row, left to right.
public class QuestHorizontalList : MonoBehaviour {
	public float spacing = 20f;

	public void FixList() {
		var scroll = GetComponent<ScrollRect>();
		// Without a ScrollRect or its content, a descendant named "Content" is used instead.
		var content = scroll != null && scroll.content != null
			? scroll.content
			: (RectTransform)GameUtils.FindDeepChild(transform, "Content");

		float x = 0f;
		foreach (Transform t in content) {
			if (!t.gameObject.activeSelf) {
				continue;
			}
			var item = (RectTransform)t;
			item.anchorMin = new Vector2(0f, item.anchorMin.y);
			item.anchorMax = new Vector2(0f, item.anchorMax.y);
			// The anchors are pinned to the left, so x is measured from the left edge. For
			// example, with widths of 100, pivot 0.5 and spacing 20, the first item sits at 50 and
			// the second at 170.
			item.anchoredPosition = new Vector2(x + item.sizeDelta.x * item.pivot.x, item.anchoredPosition.y);
			x += item.sizeDelta.x + spacing;
		}
		// The spacing added after the last item is taken back off; with no active items the width
		// is 0.
		content.sizeDelta = new Vector2(Mathf.Max(0f, x - spacing), content.sizeDelta.y);

		if (scroll != null) {
			scroll.horizontalNormalizedPosition = 0f;
		}
	}
}
