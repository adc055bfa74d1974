using UnityEngine;
using System.Collections;

// The game's shared state, read and written by the scripts.
public class Global {
	public static int score = 0;
	public static int topscore = 0;
	public static int registedscore = 0;
	public static bool bStop = false;
	public static bool bGameStart = false;
	public static string web_root = "http://rank.example";
	public static Camera cameraUi;
	public static Hashtable[] input = new Hashtable[10];
	public static Ray touchRay;
	public static RaycastHit touchHit;
	// The buttons are on layer 5.
	public static int ButtonLayerMask = 1 << 5;
}
