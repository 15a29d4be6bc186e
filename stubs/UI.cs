// Stand-in for Unity UI (UnityEngine.UI) graphics: Graphic, Image, RawImage, Text, Shadow, Outline, Mask; Canvas, CanvasGroup, Sprite.
namespace UnityEngine {
	public class Canvas : Behaviour {
		public int sortingOrder;
		public float scaleFactor = 1;
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1;
		public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
	}

	public class Sprite : Object {
		public Texture2D texture;
		public Rect rect;

		/// <summary>
		/// The pivot is ignored and not stored in this stub; Unity's Sprite keeps it and exposes it
		/// as pivot.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;
	}

	public class MaskableGraphic : Graphic {
	}

	public class Image : MaskableGraphic {
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Type type;
		public float fillAmount = 1;
	}

	public class RawImage : MaskableGraphic {
		public Texture texture;
		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class Text : MaskableGraphic {
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment;
	}

	public class Shadow : MonoBehaviour {
		public Color effectColor = new Color(0, 0, 0, 0.5f);
		public Vector2 effectDistance = new Vector2(1, -1);
	}

	public class Outline : Shadow {
	}

	public class Mask : MonoBehaviour {
		public bool showMaskGraphic = true;
	}
}
