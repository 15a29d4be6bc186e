// Stand-in for the Unity engine (UnityEngine) Animator: records triggers and parameters, plays nothing.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		public List<string> triggers = new List<string>();
		public string state;
		public float speed = 1;
		Dictionary<string, object> values;

		Dictionary<string, object> Values {
			get { return values ?? (values = new Dictionary<string, object>()); }
		}

		T Get<T>(string name) {
			object v;
			return Values.TryGetValue(name, out v) ? (T)v : default(T);
		}

		public void SetTrigger(string name) {
			// Appends on every call, so a repeated trigger is listed twice and ResetTrigger
			// removes one entry; Unity keeps a trigger as one flag.
			triggers.Add(name);
		}

		public void ResetTrigger(string name) {
			triggers.Remove(name);
		}

		public void SetBool(string name, bool value) { Values[name] = value; }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetFloat(string name, float value) { Values[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetInteger(string name, int value) { Values[name] = value; }
		public int GetInteger(string name) { return Get<int>(name); }

		public void Play(string stateName) {
			state = stateName;
		}
	}
}
