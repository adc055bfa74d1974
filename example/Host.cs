// The Unity host's part: builds the scene that the scripts expect, runs frames at a fixed step and
// turns typed commands into touches and keys. Its first argument, if any, is Global.web_root.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class Host {
	/// <summary>
	/// Seconds per frame; every frame the host runs uses it, so "wait S" runs S times 60 frames,
	/// rounded: wait 0.7 gives 42.
	/// </summary>
	public const float Step = 1 / 60f;
	/// <summary>
	/// Filled by Build and read by Show, NextObstacle and the tests; a later Build replaces them
	/// all.
	/// </summary>
	public static GameObject player, title, version, gameOver, share, rank, rankBoard, writeBoard, restart;

	/// <summary>
	/// Runs one frame before the first Show so that the scripts' Start methods have run; after that
	/// each input line is one command answered by its screen line, until input ends or
	/// Application.isPlaying turns false, which Application.Quit does.
	/// </summary>
	public static void Main(string[] args) {
		if (args.Length > 0) Global.web_root = args[0];
		Build();
		PlayerLoop.Frame(Step);
		Console.WriteLine(Show());
		string line;
		while (Application.isPlaying && (line = Console.ReadLine()) != null) Console.WriteLine(Run(line));
	}

	// UI positions are in the camera's units, 48 pixels a unit from the screen's middle.
	public static void Build() {
		// Clearing the list drops every object of an earlier Build, so the tests can build a fresh
		// scene each time.
		GameObject.all.Clear();
		// Set again because a "back" command in an earlier scene can have turned it off.
		Application.isPlaying = true;
		GameObject cam = Make("Main Camera", null, -10, 1, 2, typeof(Camera), typeof(fl_Ui));
		Make("CameraUi", null, -10, 1, 0, typeof(Camera));
		// The balloon sits at x 2 on the scene's root; its collider is 1 wide and 0.6 high and
		// deep.
		player = Box("player", null, 2, 0, 0, 1, 0.6f, 0.6f, typeof(fl_Baloon), typeof(Renderer), typeof(AudioSource));
		GameObject score = Make("score", cam, -7, 4, 2, typeof(tk2dTextMesh)), best = Make("best", cam, 7, 4, 2, typeof(tk2dTextMesh));
		title = Make("title", cam, 0, 2.5f, 2);
		version = Make("version", cam, 6, -4.5f, 2);
		gameOver = Make("gameover", cam, 0, 3.5f, 2);
		// Hidden at start; its child overRank is hidden with it, since activeInHierarchy follows
		// the parent.
		gameOver.SetActive(false);
		// Relative to gameOver, which is 3.5 up from the camera, this lands 4 right and 3 down,
		// the same screen spot as rank: 400 + 4·48 = 592 and 240 − 3·48 = 96 pixels from the
		// bottom left, as in "tap 592 96".
		GameObject overRank = Box("btn_rank", gameOver, 4, -6.5f, 2.14f, 2, 1, 0.2f);
		share = Box("btn_share", cam, -4, -3, 2.14f, 2, 1, 0.2f);
		rank = Box("btn_rank", cam, 4, -3, 2.14f, 2, 1, 0.2f);
		// Both boards start inactive and far outside the 5-unit half-height view; GameTests
		// expects them at y 0.8 and 2.0 after a run ends, which are screen points 405 278 and 405
		// 336.
		rankBoard = Box("btn_rankboard", cam, 0.1f, 20, 2.14f, 4, 1, 0.2f);
		writeBoard = Box("btn_writeboard", cam, 0.1f, 21, 2.14f, 4, 1, 0.2f);
		// At 7 left and 4 down, which is screen point 64 48.
		GameObject map = Box("btn_map", cam, -7, -4, 2.14f, 2, 1, 0.2f);
		// Layer 5 is the one set in Global.ButtonLayerMask (1 << 5), so a Physics.Raycast with
		// that mask sees only these six boxes.
		foreach (GameObject button in new[] { overRank, share, rank, rankBoard, writeBoard, map }) button.layer = 5;
		rankBoard.SetActive(false);
		writeBoard.SetActive(false);
		restart = Make("restart", cam, 0, -1, 2, typeof(tk2dTextMesh));

		// The prefabs: a land piece, and the wood with a gap from 4 to 0 below its position.
		GameObject land = Make("land", null, 0, 0, 0), wood = Make("wood", null, 0, 0, 0, typeof(fl_AddScore), typeof(fl_AutoDestroy));
		// The lower pillar spans −20 to −4 and the upper one 0 to 15, relative to the wood.
		Box("pillar", wood, 0, -12, 0, 4, 16, 0.5f);
		Box("pillar", wood, 0, 7.5f, 0, 4, 15, 0.5f);
		// Marking them prefabs keeps them out of activeInHierarchy, so Find, the tag search and
		// each frame skip them; the clones that Instantiate makes clear the mark.
		land.prefab = wood.prefab = true;
		// Clones keep the tag, so Obstacles and the tests find both kinds by it.
		land.tag = wood.tag = "Instant";

		fl_Ui ui = cam.GetComponent<fl_Ui>();
		ui.goWood = wood;
		ui.goLand = land;
		ui.goBackGround = new[] { Make("sky", null, 30, 1, 2), Make("hills", null, 20, -3, 2) };
		ui.goPlayer = player;
		ui.goScore = score;
		ui.goTopScore = best;
		ui.goTitle = title;
		ui.version = version;
		ui.goGameOver = gameOver;
		ui.goShare = share;
		ui.goRank = rank;
		ui.goRankBoard = rankBoard;
		ui.goWriteBoard = writeBoard;
		ui.goRestart = restart;
		// One empty style serves all five fields; GUIStyle has no members here.
		ui.guiWindow = ui.guiButton = ui.guiCloseButton = ui.guiInput = ui.guiLabel = new GUIStyle();
		fl_Baloon balloon = player.GetComponent<fl_Baloon>();
		// Only the names matter: Show prints the balloon's current texture name.
		balloon.texUp = new[] { new Texture { name = "up0" }, new Texture { name = "up1" }, new Texture { name = "up2" } };
		balloon.texDown = new[] { new Texture { name = "down0" }, new Texture { name = "down1" } };
		balloon.sndBurn = new AudioClip { name = "burn" };
		balloon.sndCrash = new AudioClip { name = "crash" };
		balloon.goGameOver = gameOver;
		balloon.goShare = share;
		balloon.goRankBoard = rankBoard;
		balloon.goWriteBoard = writeBoard;
		// Gives Show a texture name to print before any script sets one.
		player.GetComponent<Renderer>().material.mainTexture = balloon.texDown[0];
	}

	/// <summary>
	/// Components are added in the order given, then the object is parented and placed; the
	/// position is local, so a child's world position adds its parents' positions.
	/// </summary>
	static GameObject Make(string name, GameObject parent, float x, float y, float z, params Type[] components) {
		GameObject g = new GameObject(name);
		foreach (Type type in components) g.AddComponent(type);
		if (parent != null) g.transform.SetParent(parent.transform);
		g.transform.localPosition = new Vector3(x, y, z);
		return g;
	}

	static GameObject Box(string name, GameObject parent, float x, float y, float z, float width, float height, float depth, params Type[] components) {
		GameObject g = Make(name, parent, x, y, z, components);
		// The box is centred on the object, with width, height and depth as its sides.
		g.AddComponent<Collider>().size = new Vector3(width, height, depth);
		return g;
	}

	// tap [X Y]: a touch that begins in one frame and ends in the next, then a frame with no touch;
	// wait S; type TEXT; back.
	public static string Run(string line) {
		string[] word = line.Trim().Split(' ');
		switch (word[0]) {
		case "tap":
			bool at = word.Length > 2;
			// Without coordinates the touch is at 400 440: the middle across and 40 pixels below
			// the top, as touch y counts from the bottom.
			Vector2 position = new Vector2(at ? Number(word[1]) : 400, at ? Number(word[2]) : 440);
			Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = position } };
			PlayerLoop.Frame(Step);
			// Touch is a struct, so the array element is changed in place; the tap takes three
			// frames: began, ended, none.
			Input.touches[0].phase = TouchPhase.Ended;
			PlayerLoop.Frame(Step);
			Input.touches = new Touch[0];
			PlayerLoop.Frame(Step);
			break;
		case "wait":
			// Example: wait 2 runs 120 frames; a time under half a frame runs none.
			for (int i = (int)Math.Round(Number(word[1]) / Step); i > 0; i--) PlayerLoop.Frame(Step);
			break;
		case "type":
			// Everything after the word type, inner spaces kept, so "type Kim Lee" hands "Kim Lee"
			// to the next TextField.
			GUI.keyboard = line.Trim().Substring(4).TrimStart();
			PlayerLoop.Frame(Step);
			break;
		case "back":
			Input.keyDown = KeyCode.Escape;
			PlayerLoop.Frame(Step);
			// Cleared after one frame so that GetKeyDown is true in that frame only.
			Input.keyDown = null;
			break;
		default:
			// An unknown command runs no frame and prints this help instead of the screen line.
			return "commands: tap, tap X Y, wait S, type TEXT, back";
		}
		return Show();
	}

	/// <summary>
	/// Invariant culture makes "0.5" parse the same under any locale.
	/// </summary>
	static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

	// One line of what the screen shows.
	public static string Show() {
		AudioSource sound = player.GetComponent<AudioSource>();
		GameObject next = NextObstacle();
		// Names of the listed objects that are visible, with their parents taken into account.
		string shown = string.Join(" ", new[] { title, version, gameOver, share, rank, rankBoard, writeBoard }.Where(g => g.activeInHierarchy).Select(g => g.name));
		// Restart counts as lit only when its alpha is exactly 1.
		string s = string.Format(CultureInfo.InvariantCulture, "score {0} best {1} | shown: {2} | restart {3} | balloon y {4:0.00} z {5:0.00} rotation {6:0} {7} sound {8} | obstacles {9}, next gap at y {10}",
			Text("score"), Text("best"), shown, restart.GetComponent<tk2dTextMesh>().color.a == 1 ? "lit" : "unlit",
			player.transform.localPosition.y, player.transform.localPosition.z, player.transform.localRotation.eulerAngles.z,
			player.GetComponent<Renderer>().material.mainTexture.name, sound.isPlaying ? sound.clip.name : "none",
			Obstacles().Length, next == null ? "-" : Gap(next).ToString("0.00", CultureInfo.InvariantCulture));
		// GUI.drawn holds what OnGUI drew in the last frame, since each frame clears it first.
		return GUI.drawn.Count > 0 ? s + " | window: " + string.Join(", ", GUI.drawn) : s;
	}

	/// <summary>
	/// Wood clones only: land pieces share the tag but have no fl_AddScore, and the prefab itself
	/// is inactive.
	/// </summary>
	public static GameObject[] Obstacles() { return GameObject.FindGameObjectsWithTag("Instant").Where(g => g.GetComponent<fl_AddScore>() != null).ToArray(); }

	// The obstacle that the balloon meets next.
	public static GameObject NextObstacle() {
		// An obstacle stays next until the balloon is a full unit past it: with one at z 12, a
		// balloon at 12.5 still picks it, while at 13 it picks the following one.
		return Obstacles().Where(w => w.transform.localPosition.z + 1 > player.transform.localPosition.z).OrderBy(w => w.transform.localPosition.z).FirstOrDefault();
	}

	// The middle of an obstacle's gap, 2 below its position.
	public static float Gap(GameObject wood) { return wood.transform.localPosition.y - 2; }

	/// <summary>
	/// Find sees only active objects; score and best sit under the camera, which stays active.
	/// </summary>
	static string Text(string name) { return GameObject.Find(name).GetComponent<tk2dTextMesh>().text; }
}
