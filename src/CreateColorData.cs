/*
 * A named creator colour: its swatch colour, three more colours that start clear, and a default
 * flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CreateColorData {
	public string colorName;
	public Color mainColor;
	public List<Color> colors = new List<Color> { Color.clear, Color.clear, Color.clear };
	public bool defaultColor;
}
