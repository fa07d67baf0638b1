/*
 * Runs the sim scene against one TalkbackServer started for the class on a free loopback port, and
 * reads back the records it printed. Checks the player-key round trip, the reset of a too-short
 * key, delivery of logged errors and of periodic runtime info, and that RuntimeStats survive a
 * quit and a new start.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// Talkback and RuntimeStats in the sim scene, against the talkback server stand-in on a free port
public class TalkbackTests {
	static string server = startServer();

	static string startServer(){
		// Port 0 makes the system pick a free port, and the listener is stopped at once so
		// HttpListener can bind that port.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		TalkbackServer.start(port);
		return "http://localhost:" + port;
	}

	public TalkbackTests(){
		Application.dataPath = Path.Combine(Path.GetTempPath(), "talkback-tests-" + Guid.NewGuid());
	}

	static string last(string path){
		// The trailing space matches the exact path, so "/talkback" records don't match
		// "/talkbackRT/1". Last throws if no record has come.
		return TalkbackServer.records.Last(r => r.StartsWith(path + " "));
	}

	[Fact]
	public void firstStartGetsAKeyThatTheNextStartSends(){
		Scenes.sim(server);
		// 1.1 seconds gives the reply with the new key time to arrive and be stored under "pk".
		PlayerLoop.wait(1.1f);
		string key = PlayerPrefs.GetString("pk", "");
		Assert.True(key.Length >= 3);
		Scenes.sim(server);
		PlayerLoop.frame();
		Assert.StartsWith("/talkback/1 p=" + key + " appName=Evolution ", last("/talkback/1"));
	}

	[Fact]
	public void keyShorterThanThreeIsReset(){
		PlayerPrefs.SetString("pk", "ab");
		Scenes.sim(server);
		PlayerLoop.wait(1.1f);
		Assert.StartsWith("/talkback/1 p=ab ", last("/talkback/1"));
		Assert.Equal("", PlayerPrefs.GetString("pk", "none"));
	}

	[Fact]
	public void errorsAndRuntimeInfoReachTheServer(){
		Scenes.sim(server);
		PlayerLoop.frame();
		Debug.LogError("boom");
		PlayerLoop.wait(10.1f);
		Assert.Contains("errData=[E] (TalkbackTests) -\t boom", last("/talkbackErr/0"));
		PlayerLoop.wait(50);
		// The pattern accepts 0.02 or a value just below it, since DebugPanel's running average
		// starts at 0 and rises toward the frame time.
		Assert.Matches(@"avgFrameTime=0\.0(2|19\d*) time=60$", last("/talkbackRT/1"));
	}

	[Fact]
	public void runtimeStatsAreSavedOnQuitAndLoadedAtStart(){
		Scenes.sim(server);
		PlayerLoop.frame();
		RuntimeStats.data.npcKills = 4;
		RuntimeStats.data.openedDoors = 2;
		PlayerLoop.quit();
		Scenes.sim(server);
		PlayerLoop.frame();
		Assert.Equal((4, 2), (RuntimeStats.data.npcKills, RuntimeStats.data.openedDoors));
	}
}
