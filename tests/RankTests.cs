/*
 * Checks the rank and board buttons against a RankServer that this class starts once, on a free
 * loopback port, and that each test's web_root points to. Taps are the buttons' screen points, and
 * the results are read from GUI.drawn, the log and what the server kept.
 */
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class RankTests : Scene {
	static int port = StartServer();

	static int StartServer() {
		// Port 0 lets the system pick a free port; the listener is stopped so that RankServer can
		// take it.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		RankServer.Start(port);
		return port;
	}

	public RankTests() { Global.web_root = "http://127.0.0.1:" + port; }

	[Fact]
	public void RankWithANameRegistersTheBestScore() {
		ScoreOneThenSink();
		// 592 96 is the rank button, 4 units right and 3 down from the middle at 48 pixels a unit.
		Host.Run("tap 592 96");
		Assert.Contains("label \"Your BEST Score is 1\"", GUI.drawn);
		Host.Run("tap 750 340");
		Assert.Empty(GUI.drawn);
		Host.Run("tap 592 96");
		Host.Run("tap");
		Assert.True(Global.bStop && !Global.bGameStart);
		Host.Run("type Kim Lee");
		Assert.Contains("field \"Kim Lee\"", GUI.drawn);
		Assert.Matches("\nOpenURL http://rank.example/\\?sid=[0-9a-f]{32}\n", Said("tap 700 210"));
		Assert.Contains("/regist score=1&name=Kim%20Lee", RankServer.posted);
		Assert.Equal(1, Global.registedscore);
		Assert.Empty(GUI.drawn);
		Assert.EndsWith("\nOpenURL http://rank.example\n", Said("tap 592 96"));
		Assert.Empty(GUI.drawn);
	}

	[Fact]
	public void WriteBoardPostsTheBestScoreAndOpensTheTemporaryRank() {
		ScoreOneThenSink();
		Assert.Matches("\nOpenURL http://rank.example/temp_rank\\?sid=[0-9a-f]{32}\n", Said("tap 405 336"));
		Assert.Contains("/write_rank score=1", RankServer.posted);
	}

	[Fact]
	public void WriteBoardWithoutAServerLogsTheErrorAndOpensNothing() {
		Sink();
		Global.web_root = "http://127.0.0.1:1";
		string said = Said("tap 405 336");
		Assert.Contains("_write_rank : Error - ", said);
		Assert.DoesNotContain("OpenURL", said);
	}

	[Theory]
	[InlineData("tap 405 278", "\nOpenURL http://rank.example\n")]
	[InlineData("tap 208 96", "\nOpenURL http://rank.example/share\n")]
	[InlineData("tap 64 48", "\nMAP\n")]
	public void RankBoardShareAndMapButtons(string tap, string said) {
		Sink();
		Assert.Contains(said, Said(tap));
	}
}
