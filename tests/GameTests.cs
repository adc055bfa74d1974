/*
 * Runs the example host through whole games and checks what the scripts do to the scene and to
 * Global. Each test gets its own Scene, because xUnit makes a new instance per test: the
 * constructor resets the Global statics, sends console output to a log, rebuilds the scene and
 * lets six frames pass. Tests drive the game with Host.Run commands or by calling PlayerLoop.Frame
 * themselves, and Fly moves the balloon by hand between frames. Parallel runs are switched off
 * because the scene, Input, GUI and Console are process-wide statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A new scene of the example, on the title, for each test.
public class Scene {
	protected StringWriter log = new StringWriter();
	protected GameObject player;

	public Scene() {
		// Global keeps its statics between tests and Build does not touch them, so they are reset
		// here.
		Global.score = Global.topscore = Global.registedscore = 0;
		Global.bStop = Global.bGameStart = false;
		Global.web_root = "http://rank.example";
		// Debug.Log and OpenURL write to Console, so everything they print lands in log.
		Console.SetOut(log);
		Host.Build();
		player = Host.player;
		// Six frames, so every script has started and the title is showing.
		Host.Run("wait 0.1");
	}

	protected static Vector3 At(GameObject g) { return g.transform.localPosition; }
	/// <summary>
	/// Reads the value after each of count frames.
	/// </summary>
	protected static List<T> Frames<T>(int count, Func<T> read) {
		List<T> seen = new List<T>();
		for (int i = 0; i < count; i++) {
			PlayerLoop.Frame(Host.Step);
			seen.Add(read());
		}
		return seen;
	}
	protected string Said(string command) {
		// Returns only what this one command prints, its screen line included.
		int start = log.GetStringBuilder().Length;
		Host.Run(command);
		return log.ToString().Substring(start);
	}

	// Frames in which the balloon is held in the gap of the obstacle ahead.
	protected void Fly(int frames) {
		for (; frames > 0; frames--) {
			GameObject next = Host.NextObstacle();
			// The balloon is held at the middle of the gap, whose edges are 2 away, while its
			// collider reaches only 0.3 from its centre, so no pillar is touched; x and z are
			// kept.
			if (next != null) player.transform.localPosition = new Vector3(2, Host.Gap(next), At(player).z);
			PlayerLoop.Frame(Host.Step);
		}
	}

	// A run that sinks to the floor.
	protected void Sink() {
		Host.Run("tap");
		Host.Run("wait 2");
	}

	// A run that passes one obstacle, then sinks.
	protected void ScoreOneThenSink() {
		Host.Run("tap");
		// At 3 units a second, 280 frames move 14 units: past the first obstacle 12 ahead, but
		// short of the next one 5 further.
		Fly(280);
		Host.Run("wait 2");
	}
}

public class GameTests : Scene {
	[Fact]
	public void TitleDriftsThenTheFirstTapStartsPlay() {
		Assert.True(Host.version.activeInHierarchy);
		Assert.Equal(10, Global.input.Length);
		Assert.All(Global.input, slot => Assert.Equal(-1, (int)slot["id"]));
		float z = At(player).z;
		Host.Run("wait 1");
		// The title drift is 3 units a second: 60 frames give 3 units.
		Assert.Equal(z + 3, At(player).z, 2);
		Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Instant"));
		Assert.Empty(Host.Obstacles());

		z = At(player).z;
		Host.Run("tap");
		Assert.True(Global.bGameStart);
		Assert.DoesNotContain(new[] { Host.title, Host.version, Host.gameOver, Host.share, Host.rank, Host.rankBoard, Host.writeBoard }, g => g.activeInHierarchy);
		// 7 ahead of the balloon at the tap, then the first 5 further.
		Assert.Equal(z + 0.05f + 12, At(Host.Obstacles().Single()).z, 2);
	}

	[Fact]
	public void TapLiftsAndTurnsTheBalloonThenItFalls() {
		Host.Run("tap");
		AudioSource sound = player.GetComponent<AudioSource>();
		Assert.True(sound.isPlaying && sound.clip.name == "burn");
		float y = At(player).y;
		// After a tap the turn only climbs, never falling back, and ends on 358.
		List<float> turn = Frames(36, () => player.transform.localRotation.eulerAngles.z);
		Assert.Contains(179f, turn);
		Assert.Equal(358f, turn.Last());
		Assert.Equal(turn.OrderBy(r => r), turn);
		Assert.StartsWith("up", player.GetComponent<Renderer>().material.mainTexture.name);
		Assert.True(At(player).y > y);

		y = At(player).y;
		Host.Run("wait 0.7");
		Assert.StartsWith("down", player.GetComponent<Renderer>().material.mainTexture.name);
		Assert.True(At(player).y < y);
	}

	[Fact]
	public void BalloonFramesCycleFourTimesASecond() {
		List<string> seen = Frames(120, () => player.GetComponent<Renderer>().material.mainTexture.name);
		// 120 frames are two seconds; four changes a second give 7 or 8 changes between
		// neighbouring frames, depending on where the cycle starts.
		Assert.InRange(seen.Zip(seen.Skip(1), (a, b) => a != b).Count(changed => changed), 7, 8);
		Assert.Equal(new[] { "down0", "down1" }, seen.Distinct().OrderBy(n => n));
	}

	[Fact]
	public void WorldScrollsWithLandEveryTenAndObstaclesEveryFive() {
		Host.Run("tap");
		GameObject[] moving = { player, GameObject.Find("Main Camera"), GameObject.Find("sky"), GameObject.Find("hills") };
		float[] z = moving.Select(g => At(g).z).ToArray();
		Fly(240);
		// 240 frames at 3 units a second make 12 units, for the balloon, the camera and both
		// backgrounds.
		for (int i = 0; i < moving.Length; i++) Assert.Equal(z[i] + 12, At(moving[i]).z, 2);

		float[] woods = Host.Obstacles().Select(w => At(w).z).OrderBy(v => v).ToArray();
		Assert.Equal(3, woods.Length);
		Assert.All(woods.Zip(woods.Skip(1), (a, b) => b - a), d => Assert.Equal(5, d, 3));
		Assert.All(Host.Obstacles(), w => Assert.InRange(At(w).y, -1.1f, 6.2f));
		float[] land = GameObject.FindGameObjectsWithTag("Instant").Where(g => g.name == "land").Select(g => At(g).z).ToArray();
		Assert.All(land.Zip(land.Skip(1), (a, b) => b - a), d => Assert.Equal(10, d, 3));
	}

	[Fact]
	public void PassingAnObstacleScoresOnceAndTheBestRisesAfterTheRun() {
		Host.Run("tap");
		Fly(280);
		Assert.Equal(1, Global.score);
		Assert.Equal("1", GameObject.Find("score").GetComponent<tk2dTextMesh>().text);
		Assert.Equal(0, Global.topscore);
		Host.Run("wait 2");
		Assert.True(Global.bStop);
		Assert.Equal(1, Global.topscore);
	}

	[Fact]
	public void ObstacleGoesTenUnitsBehindTheBalloon() {
		Host.Run("tap");
		GameObject first = Host.Obstacles()[0];
		float behind = 0;
		// Measured before each frame, so behind keeps the last distance at which the obstacle
		// still existed; the loop stops after 600 frames in any case.
		for (int i = 0; i < 600 && Host.Obstacles().Contains(first); i++) {
			behind = At(player).z - At(first).z;
			Fly(1);
		}
		Assert.DoesNotContain(first, Host.Obstacles());
		Assert.InRange(behind, 9.9f, 10f);
	}

	void AssertGameOver() {
		Assert.True(Global.bStop);
		Assert.False(Global.bGameStart);
		Assert.Equal("crash", player.GetComponent<AudioSource>().clip.name);
		Assert.All(new[] { Host.gameOver, Host.share, Host.rankBoard, Host.writeBoard }, g => Assert.True(g.activeInHierarchy));
		// The boards are moved from y 20 and 21 into view.
		Assert.Equal(new Vector3(0.1f, 0.8f, 2.14f), At(Host.rankBoard));
		Assert.Equal(new Vector3(0.1f, 2.0f, 2.14f), At(Host.writeBoard));
	}

	[Fact]
	public void SinkingToTheFloorEndsTheRunAndRestartBlinks() {
		Sink();
		Assert.Equal(-4.5f, At(player).y);
		AssertGameOver();
		List<float> lit = Frames(120, () => Host.restart.GetComponent<tk2dTextMesh>().color.a);
		// Frames at which the alpha differs from the frame before.
		int[] toggles = Enumerable.Range(1, 119).Where(i => lit[i] != lit[i - 1]).ToArray();
		Assert.InRange(toggles.Length, 3, 4);
		// The changes come about 30 frames apart, half a second per blink.
		Assert.All(toggles.Zip(toggles.Skip(1), (a, b) => b - a), frames => Assert.InRange(frames, 29, 31));
	}

	[Fact]
	public void HittingAnObstacleEndsTheRun() {
		Host.Run("tap");
		GameObject first = Host.Obstacles()[0];
		for (int i = 0; i < 400 && !Global.bStop; i++) {
			// One unit above the wood's position is inside the upper pillar, which starts at that
			// position, so the balloon hits it.
			player.transform.localPosition = new Vector3(2, At(first).y + 1, At(player).z);
			PlayerLoop.Frame(Host.Step);
		}
		Assert.Contains("Died", log.ToString());
		// The boxes meet once their z centres are under (0.6 + 0.5) / 2 = 0.55 apart, so the crash
		// comes before the balloon reaches the obstacle's z.
		Assert.True(At(player).z < At(first).z);
		AssertGameOver();
	}

	[Fact]
	public void TapAfterGameOverRestartsAtOnce() {
		Sink();
		// Set by hand to show that the restart tap clears it.
		Global.score = 5;
		GameObject[] instant = GameObject.FindGameObjectsWithTag("Instant");
		Host.Run("tap");
		Assert.DoesNotContain(instant, g => GameObject.all.Contains(g));
		Assert.Equal(0, Global.score);
		Assert.False(Global.bStop);
		Assert.True(Global.bGameStart);
		Assert.False(Host.gameOver.activeInHierarchy);
		Assert.Equal(0, Host.restart.GetComponent<tk2dTextMesh>().color.a);
		Assert.InRange(At(player).z, 0, 0.2f);
		Assert.InRange(At(player).y, 0, 0.1f);
		Assert.Single(Host.Obstacles());
	}

	[Fact]
	public void BackKeyQuits() {
		Assert.Contains("Escape!", Said("back"));
		Assert.False(Application.isPlaying);
	}

	[Fact]
	public void OnlyTheFirstSlotActsAndOnlyWhenItsTouchBegins() {
		Touch finger = new Touch { phase = TouchPhase.Began, position = new Vector2(400, 440) };
		Input.touches = new[] { finger };
		PlayerLoop.Frame(Host.Step);
		finger.phase = TouchPhase.Stationary;
		// The first finger is held while a second one begins.
		Input.touches = new[] { finger, new Touch { fingerId = 1, phase = TouchPhase.Began, position = new Vector2(400, 440) } };
		Frames(3, () => 0);
		Input.touches = new Touch[0];
		Assert.Equal(1, (int)Global.input[1]["id"]);
		// Only one "Tabbed" line is logged, from the first finger's begin, even though the second
		// finger also began.
		Assert.Single(log.ToString().Split('\n'), line => line == "Tabbed");
		PlayerLoop.Frame(Host.Step);
		// Once no touch remains, every slot is back to −1.
		Assert.All(Global.input, slot => Assert.Equal(-1, (int)slot["id"]));
	}

	[Fact]
	public void HeightAndFallSpeedAreClamped() {
		// Each tap is three frames; twenty taps push the balloon to the ceiling of 6.5.
		for (int i = 0; i < 20; i++) Host.Run("tap");
		Assert.Equal(6.5f, At(player).y);
		List<float> y = Frames(150, () => At(player).y);
		// No drop in one frame exceeds 8.8 units a second, about 0.147 a frame, with 0.001 to
		// spare.
		Assert.All(y.Zip(y.Skip(1), (a, b) => a - b), drop => Assert.True(drop <= 8.8f * Host.Step + 0.001f));
		Assert.Equal(-4.5f, y.Last());
	}
}
