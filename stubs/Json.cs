// Stand-in for the Unity engine (UnityEngine): JsonUtility over the fields Unity serialises (public or [SerializeField]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine {
	public static class JsonUtility {
		public static string ToJson(object obj, bool prettyPrint = false) {
			if (obj == null) return "";
			MemoryStream ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(w, obj, obj.GetType());
			return Encoding.UTF8.GetString(ms.ToArray());
		}
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type) {
			if (string.IsNullOrEmpty(json)) return null;
			using (JsonDocument d = Parse(json)) return Read(d.RootElement, type, null);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite) {
			using (JsonDocument d = Parse(json)) Fill(d.RootElement, objectToOverwrite);
		}

		static JsonDocument Parse(string json) {
			try {
				return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
		}

		// Object references, dictionaries and events are left out, as Unity's JSON has no place for them.
		static bool Written(Type t) {
			if (Engine.IsSeq(t)) t = Engine.Elem(t);
			return !typeof(Object).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Events.UnityEventBase).IsAssignableFrom(t);
		}

		static void Write(Utf8JsonWriter w, object v, Type t) {
			if (t == typeof(string)) {
				w.WriteStringValue((string)v ?? "");
			} else if (t == typeof(bool)) {
				w.WriteBooleanValue((bool)v);
			} else if (t.IsEnum || t.IsPrimitive) {
				w.WriteRawValue(Convert.ToString(t.IsEnum ? Convert.ToInt64(v) : v, CultureInfo.InvariantCulture));
			} else if (Engine.IsSeq(t)) {
				w.WriteStartArray();
				foreach (object x in (IList)v ?? new object[0]) Write(w, x, Engine.Elem(t));
				w.WriteEndArray();
			} else {
				w.WriteStartObject();
				v = v ?? Engine.New(t);
				foreach (FieldInfo f in Engine.Fields(v.GetType())) {
					if (!Written(f.FieldType)) continue;
					w.WritePropertyName(f.Name);
					Write(w, f.GetValue(v), f.FieldType);
				}
				w.WriteEndObject();
			}
		}

		// Enums from numbers or names; nested objects filled into what the field already holds.
		static object Read(JsonElement e, Type t, object current) {
			JsonValueKind k = e.ValueKind;
			if (k == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return k == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool)) return k == JsonValueKind.True;
			// A string is taken here as an enum name, ignoring case; Unity's JsonUtility reads
			// enums only as numbers.
			if (t.IsEnum) return k == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive) return Convert.ChangeType(k == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble(), t, CultureInfo.InvariantCulture);
			if (Engine.IsSeq(t)) {
				List<object> items = new List<object>();
				foreach (JsonElement x in e.EnumerateArray()) items.Add(Read(x, Engine.Elem(t), null));
				IList res = t.IsArray ? Array.CreateInstance(Engine.Elem(t), items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++) {
					if (t.IsArray) res[i] = items[i];
					else res.Add(items[i]);
				}
				return res;
			}
			object o = current ?? Engine.New(t);
			Fill(e, o);
			return o;
		}

		static void Fill(JsonElement e, object o) {
			if (e.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
			foreach (FieldInfo f in Engine.Fields(o.GetType())) {
				if (Written(f.FieldType) && e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(o, Read(v, f.FieldType, f.GetValue(o)));
			}
		}
	}
}
