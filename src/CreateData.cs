/*
 * Loads the creator's catalogue once from the Resources asset Data/CreateData. The catalogue holds
 * element lists for protos and decos and a colour list for each. It then builds name-keyed
 * dictionaries over those lists. The dictionaries are not serialized and exist only on the lazily
 * built Instance, so code should read them through Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CreateData {
	public List<CreateElementData> protos = new List<CreateElementData>();
	public List<CreateColorData> protoColors = new List<CreateColorData>();
	public List<CreateElementData> decos = new List<CreateElementData>();
	public List<CreateColorData> decoColors = new List<CreateColorData>();

	[NonSerialized] public Dictionary<string, CreateElementData> allProtos;
	[NonSerialized] public Dictionary<string, CreateColorData> allProtoColors;
	[NonSerialized] public Dictionary<string, CreateElementData> allDecos;
	[NonSerialized] public Dictionary<string, CreateColorData> allDecoColors;

	private static CreateData instance;
	public static CreateData Instance {
		get {
			if (instance == null) {
				// Building the dictionaries before the instance is stored means no caller ever
				// sees the instance with null dictionaries.
				var data = JsonUtility.FromJson<CreateData>(Resources.Load<TextAsset>("Data/CreateData").text);
				data.allProtos = ByName(data.protos);
				data.allDecos = ByName(data.decos);
				data.allProtoColors = ByName(data.protoColors);
				data.allDecoColors = ByName(data.decoColors);
				instance = data;
			}
			return instance;
		}
	}

	private static Dictionary<string, CreateElementData> ByName(List<CreateElementData> list) {
		var res = new Dictionary<string, CreateElementData>();
		foreach (var e in list) {
			// With duplicate names the later entry wins; two entries named "Blue" leave the second
			// one in the dictionary.
			res[e.elementName] = e;
		}
		return res;
	}

	private static Dictionary<string, CreateColorData> ByName(List<CreateColorData> list) {
		var res = new Dictionary<string, CreateColorData>();
		foreach (var c in list) {
			// Same rule as above: a later colour with the same colorName replaces the earlier one.
			res[c.colorName] = c;
		}
		return res;
	}
}
