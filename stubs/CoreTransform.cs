// Stand-in for the Unity engine (UnityEngine): Transform hierarchy and maths, RectTransform anchors and corners.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;

		internal Transform() {
		}

		public Transform parent { get => parentT; set => SetParent(value); }
		public Transform root => parentT == null ? this : parentT.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() {
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}

		public void SetParent(Transform p, bool worldPositionStays = true) {
			if (ReferenceEquals(p, parentT)) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				ls = p == null ? ws : Div(ws, p.lossyScale);
			}
			Engine.Refresh(gameObject);
		}

		// A direct child by name, or a path "a/b" of children.
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) if ((t = t?.children.Find(c => c.name == part)) == null) return null;
			return t;
		}
		public bool IsChildOf(Transform p) => this == p || parentT != null && parentT.IsChildOf(p);

		public int GetSiblingIndex() => parentT != null ? parentT.children.IndexOf(this) : Engine.objects.FindAll(g => g.transform.parentT == null).IndexOf(gameObject);
		public void SetSiblingIndex(int index) {
			if (parentT == null) return;
			parentT.children.Remove(this);
			// Unity also reorders root objects within their scene. In this stub a transform with
			// no parent is left where it is. GetSiblingIndex then still reports its place among
			// all root objects.
			parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
		}
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public void SetAsFirstSibling() => SetSiblingIndex(0);

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
		public Vector3 position {
			get => parentT == null ? lp : parentT.TransformPoint(lp);
			set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation {
			get => parentT == null ? lr : parentT.rotation * lr;
			set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		public Vector3 TransformPoint(Vector3 p) => Up(lp + lr * Vector3.Scale(ls, p), true);
		public Vector3 TransformVector(Vector3 v) => Up(lr * Vector3.Scale(ls, v), false);
		Vector3 Up(Vector3 v, bool point) => parentT == null ? v : point ? parentT.TransformPoint(v) : parentT.TransformVector(v);
		public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(lr) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - lp), ls);
		public Vector3 InverseTransformVector(Vector3 v) => Div(Quaternion.Inverse(lr) * (parentT == null ? v : parentT.InverseTransformVector(v)), ls);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public void Rotate(float x, float y, float z) => lr = lr * Quaternion.Euler(x, y, z);
		public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);
	}

	public sealed class RectTransform : Transform {
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);
		Vector2 ap;

		internal RectTransform() {
		}

		// Moving the anchored position moves the transform by as much.
		public Vector2 anchoredPosition {
			get => ap;
			set {
				// Unity places a RectTransform from its anchors, pivot and the parent's rect. This
				// stub only adds the change in anchoredPosition to localPosition, so the two stay
				// apart by whatever offset they had. For example, with localPosition (10, 0) and
				// anchoredPosition (0, 0), setting (5, 5) gives localPosition (15, 5).
				lp += (Vector3)(value - ap);
				ap = value;
			}
		}
		public Vector2 offsetMin {
			get => ap - Vector2.Scale(sizeDelta, pivot);
			set {
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}
		public Vector2 offsetMax {
			get => ap + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set {
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}
		// Size from the parent's rect (the screen for a top RectTransform), the anchors and sizeDelta.
		public Rect rect {
			get {
				Rect p = parentT is RectTransform r ? r.rect : new Rect(0, 0, Screen.width, Screen.height);
				Vector2 s = Vector2.Scale(new Vector2(p.width, p.height), anchorMax - anchorMin) + sizeDelta;
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}
		public void GetWorldCorners(Vector3[] corners) {
			Rect r = rect;
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(new Vector3(i < 2 ? r.xMin : r.xMax, i == 1 || i == 2 ? r.yMax : r.yMin, 0));
		}
	}
}
