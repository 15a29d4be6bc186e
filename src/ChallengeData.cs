/*
 * Holds one quest level as read from JSON. It has answer strings for four steps (proto, proto
 * colour, deco and deco colour), the options offered for each step, and the reward type.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChallengeData {
	public enum RewardType {
		None,
		Proto,
		Deco
	}

	public string levelName;
	public string uuid;
	public bool isTutorial;

	public string protoAnswer;
	public string protoColorAnswer;
	public string decoAnswer;
	public string decoColorAnswer;

	public List<string> protoOptions;
	public List<string> protoColorOptions;
	public List<string> decoOptions;
	public List<string> decoColorOptions;

	public RewardType rewardType;

	/// <summary>
	/// A null list and an empty list both count as no options, so the step has nothing to offer.
	/// </summary>
	public bool HasProtoOptions {
		get { return protoOptions != null && protoOptions.Count > 0; }
	}

	public bool HasProtoColorOptions {
		get { return protoColorOptions != null && protoColorOptions.Count > 0; }
	}

	public bool HasDecoOptions {
		get { return decoOptions != null && decoOptions.Count > 0; }
	}

	public bool HasDecoColorOptions {
		get { return decoColorOptions != null && decoColorOptions.Count > 0; }
	}
}
