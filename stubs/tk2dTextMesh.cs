// Stand-in of 2D Toolkit's text mesh: it holds the text and the colour that it would draw.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour {
	public string text = "";
	public Color color;
}
