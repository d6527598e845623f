/*
 * xUnit tests that play the game through the Engine loop, with a socket.io relay as the only
 * outside service. The static constructor makes sure something answers on port 80 of the host
 * named in Resources/ip.txt, and starts node on stubs/relay/relay.js when nothing does. Each
 * test's constructor rebuilds level 0 with Program.Build and runs one frame, and Dispose sends
 * OnApplicationQuit. Frames steps an exact count where a test counts game time, while Wait and
 * Until step frames in real time, so that socket replies arriving on other threads reach the game
 * and the Controllers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SocketIOClient;
using UnityEngine;
using Xunit;

// Each test builds the game through the example's scene and plays the frames, the keys and, where the
// claw must move or meet a trigger, the physics. Controllers are socket.io clients on the relay.
public class GameTests : IDisposable
{
	/// <summary>
	/// Read once for the whole run; Trim drops a trailing newline so that it does not end up inside
	/// the relay URL.
	/// </summary>
	static string host = File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "ip.txt")).Trim();
	MainScript main;
	ClawHorizontalScript claw;
	
	static GameTests()
	{
		try
		{
			// A SocketException from this probe, such as a refused connection, means no relay
			// answers yet, so one is started; a relay that already answers is reused.
			new TcpClient(host, 80).Close();
		}
		catch(SocketException)
		{
			string root = AppContext.BaseDirectory;
			while(!Directory.Exists(Path.Combine(root, "stubs")))
			{
				// BaseDirectory ends in a separator, so trimming it first makes each step go up
				// one folder: /a/b/bin/ becomes /a/b/bin and then /a/b.
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			Process relay = Process.Start(new ProcessStartInfo("node", "stubs/relay/relay.js") { WorkingDirectory = root, RedirectStandardOutput = true });
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => relay.Kill();
			// Blocks until the relay writes its first line of output, so no Controller connects
			// before that.
			relay.StandardOutput.ReadLine();
		}
	}
	
	public GameTests()
	{
		Engine.Load(Program.Build);
		main = GameObject.Find("Main").GetComponent<MainScript>();
		claw = GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>();
		// One frame, so that every behaviour's Start and a first FixedUpdate and Update have run
		// before the test begins.
		Engine.Frame();
	}
	
	public void Dispose()
	{
		// Only behaviours of objects still active in the current scene get OnApplicationQuit;
		// scripts dropped by a reload do not, which is why the restart test sends it by hand.
		Engine.Quit();
	}
	
	static void Frames(int count)
	{
		for(int i = 0; i < count; i++)
		{
			Engine.Frame();
		}
	}
	
	static bool Wait(Func<bool> done, double seconds)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		// How many frames pass here is not fixed, since it depends on real time; tests that count
		// game time use Frames instead.
		while(!done() && DateTime.Now < end)
		{
			Engine.Frame();
			Thread.Sleep(5);
		}
		// Checked once more after the loop, so a condition met in the last frame still counts.
		return done();
	}
	
	static void Until(Func<bool> done)
	{
		Assert.True(Wait(done, 10));
	}
	
	class Controller
	{
		public Client socket = new Client("http://" + host + ":80");
		public List<string> received = new List<string>();
		
		public Controller()
		{
			bool opened = false;
			socket.Opened += (sender, e) => opened = true;
			// The client raises this on its own thread, so writes to received take the lock.
			socket.Message += (sender, e) => { lock(received) received.Add(e.Message.MessageText); };
			socket.Connect();
			Until(() => opened);
		}
		
		public string Got(string selector)
		{
			lock(received)
			{
				// Matches the raw JSON text, so the selector must be written with no spaces around
				// the colon; the closing quote keeps a longer selector from matching. Gives null
				// when none has come.
				return received.Find(text => text.Contains("\"selector\":\"" + selector + "\""));
			}
		}
		
		// Joins, again while the game is not yet on the relay to answer.
		public Controller Join()
		{
			// Up to 5 requests, each waited on for up to 2 s, stopping once any message has
			// arrived; the assertion only checks that something came back, not what.
			for(int i = 0; i < 5 && received.Count == 0; i++)
			{
				socket.Send("{\"selector\":\"connection\"}");
				Wait(() => received.Count > 0, 2);
			}
			Assert.NotEmpty(received);
			return this;
		}
		
		public void Steer(float angle, float length)
		{
			// Invariant formatting keeps a dot as the decimal mark, so 0.4f goes out as 0.4
			// whatever the culture; doubled braces are literal braces.
			socket.Send(FormattableString.Invariant($"{{\"selector\":\"update\",\"angle\":{angle},\"length\":{length}}}"));
		}
	}
	
	static List<GameObject> Cats()
	{
		// Searches the scene's root list, not the active objects, so deactivated cats still count;
		// Instantiate names each copy of the Cat prefab Cat(Clone).
		return Engine.scene.FindAll(g => g.name == "Cat(Clone)");
	}
	
	static float Spring(GameObject cat, string joint)
	{
		return cat.transform.Find(joint).GetComponent<SpringJoint2D>().distance;
	}
	
	void Trigger(string name)
	{
		// Engine detects no collisions, so this hands the named trigger's Collider2D to
		// OnTriggerEnter2D on every behaviour of the claw's object; GameObject.Find needs the
		// trigger to be active.
		claw.gameObject.SendMessage("OnTriggerEnter2D", GameObject.Find(name).GetComponent<Collider2D>());
	}
	
	void StartRound()
	{
		// Two presses take two frames, because Engine hands out one key per frame; 129 frames are
		// 2.58 s, one frame past the point where the start test sees the round begin.
		Engine.Press(KeyCode.Space);
		Engine.Press(KeyCode.Space);
		Frames(2 + 127);
		// The claw has come back to the centre; it sinks below y = 36 and waits 1 s before it wanders.
		claw.transform.position = new Vector3(0, 30, 0);
		// 53 frames give 1.06 s of game time for that.
		Frames(53);
	}
	
	// Crosses the drop trigger until the claw drops rather than wanders on, then waits until it lifts.
	void DropAndLift()
	{
		do
		{
			// Each pass crosses the trigger 20 times and then lets 260 frames (5.2 s) pass; passes
			// repeat until the claw reports closed.
			for(int i = 0; i < 20; i++)
			{
				Trigger("DropTrigger");
			}
			Frames(260);
		}
		while(!claw.isClawClosed);
	}
	
	[Fact]
	public void ConnectShowsTheHostAndAnnouncesTheGame()
	{
		Assert.Equal("127.0.0.1", main.ipText.GetComponent<TextMesh>().text);
		Assert.Contains("\"character\":0", new Controller().Join().Got("character"));
	}
	
	[Fact]
	public void JoinGivesSlotsAndSpawnsCatsAfterTheTitle()
	{
		Controller first = new Controller().Join();
		Controller second = new Controller().Join();
		Assert.Contains("\"character\":0", first.Got("character"));
		Assert.Contains("\"character\":1", second.Got("character"));
		Frames(5);
		Assert.Empty(Cats());
		
		Engine.Press(KeyCode.Space);
		Frames(2);
		List<GameObject> cats = Cats();
		Assert.Equal(2, cats.Count);
		// Slot 0 is expected at x -30 and slot 1 four units to its right, both at y 48.
		Assert.Equal(new Vector3(-30, 48, 0), cats[0].transform.position);
		Assert.Equal(new Vector3(-26, 48, 0), cats[1].transform.position);
		// Resources.Load only gives a blank material named after its path, so these names are the
		// load paths; the loads succeed only where matching files exist under Resources.
		Assert.Equal("Mat00", cats[0].renderer.material.name);
		Assert.Equal("Mat01", cats[1].renderer.material.name);
	}
	
	[Fact]
	public void AnswersInProgressWhileARoundRunsAndFullPast32()
	{
		Controller crowd = new Controller().Join();
		for(int i = 1; i < 33; i++)
		{
			// With Join's own request, that is at least 33 requests from one socket; exactly 32
			// character replies and one full are expected.
			crowd.socket.Send("{\"selector\":\"connection\"}");
		}
		Until(() => crowd.Got("full") != null);
		Assert.Equal(32, crowd.received.FindAll(text => text.Contains("character")).Count);
		
		// The one told full has no player object to stop the cats spawning.
		Frames(33);
		StartRound();
		Assert.Equal(32, Cats().Count);
		Controller late = new Controller().Join();
		Assert.NotNull(late.Got("inprogress"));
	}
	
	[Fact]
	public void SteeringSquashesTheCatAndItsMeshFollowsTheJoints()
	{
		Controller player = new Controller().Join();
		Engine.Press(KeyCode.Space);
		Frames(3);
		GameObject cat = Cats()[0];
		
		// An update from an id that has no player changes no cat.
		Controller stranger = new Controller();
		// Sent before this client joins, so no player exists for its id.
		stranger.Steer(0, 1);
		stranger.Join();
		Frames(2);
		Assert.Equal(3.0f, Spring(cat, "GameObject1"));
		
		// GameObject1 was built at the corner (1.5, 1.5), since 1.4 × cos 45° rounds to 1; length
		// 0.4 at angle 0 should bring only its spring from 3 to 2.7.
		player.Steer(0, 0.4f);
		Until(() => Spring(cat, "GameObject1") < 3);
		Assert.Equal(2.7f, Spring(cat, "GameObject1"), 4);
		Assert.Equal(3.0f, Spring(cat, "GameObject7"), 4);
		
		player.Steer(0, 0);
		Until(() => Spring(cat, "GameObject1") == 3);
		// Back at length 0, the spring of GameObject0, an edge joint at (1.5, 0), is expected at
		// 3√2, about 4.243.
		Assert.Equal(3.0f * Mathf.Sqrt(2), Spring(cat, "GameObject0"), 4);
		
		cat.transform.Find("GameObject1").localPosition = new Vector3(2, 2, 0);
		Frames(1);
		// The mesh picks up the moved joint a frame later: (2, 2) shows as vertex (2.4, 2.5).
		Assert.Equal(new Vector3(2.4f, 2.5f, 0), cat.GetComponent<MeshFilter>().mesh.vertices[1]);
	}
	
	[Fact]
	public void SpaceOnTheTitleHidesItAndStopsTheMusic()
	{
		Assert.True(main.music.GetComponent<AudioSource>().isPlaying);
		Engine.Press(KeyCode.Space);
		Frames(1);
		Assert.False(main.title.activeSelf);
		Assert.False(main.music.GetComponent<AudioSource>().isPlaying);
	}
	
	[Fact]
	public void StartingARoundTellsTheControllersAndSendsTheClawOff()
	{
		Controller player = new Controller().Join();
		Engine.Press(KeyCode.Space);
		Engine.Press(KeyCode.Space);
		Frames(2);
		Assert.True(main.coin.GetComponent<AudioSource>().isPlaying);
		Assert.True(main.boyGraphic.activeSelf);
		float connectY = main.connect.transform.position.y;
		Frames(120);
		Assert.True(main.connect.transform.position.y > connectY);
		Assert.False(main.chime.GetComponent<AudioSource>().isPlaying);
		
		// The round begins between 122 and 128 frames after the presses, that is 2.44 to 2.56 s:
		// the chime is silent before and playing after.
		Frames(6);
		Assert.True(main.isInProgress);
		Assert.True(main.chime.GetComponent<AudioSource>().isPlaying);
		Assert.True(main.music.GetComponent<AudioSource>().isPlaying);
		Assert.Equal(new Vector3(0, 52, 0), claw.transform.position);
		Until(() => player.Got("inProgress") != null);
	}
	
	[Fact]
	public void ClawRunDropsLiftsAndBringsTheWallsInAfterTwoMisses()
	{
		StartRound();
		Rigidbody2D body = claw.GetComponent<Rigidbody2D>();
		Assert.Equal(16, Math.Abs(body.velocity.x), 3);
		
		DropAndLift();
		Assert.InRange(body.velocity.y, 12, 36);
		Trigger("LiftTrigger");
		Assert.False(claw.isClawClosed);
		Frames(10);
		Assert.Equal(-29, claw.leftWall.transform.position.x);
		
		DropAndLift();
		Trigger("LiftTrigger");
		Frames(1);
		// On the second miss the walls move in by 0.02 in one frame, which is 1 unit a second.
		// After 300 more frames that rate would give 6.02 units, yet the wall stands at -25, so it
		// stops after 4.
		Assert.Equal(-28.98f, claw.leftWall.transform.position.x, 4);
		Assert.Equal(28.98f, claw.rightWall.transform.position.x, 4);
		Frames(300);
		Assert.Equal(-25, claw.leftWall.transform.position.x, 1);
	}
	
	[Fact]
	public void ACatchResetsTheMissCount()
	{
		new Controller().Join();
		StartRound();
		GameObject cat = Cats()[0];
		DropAndLift();
		Trigger("LiftTrigger");
		DropAndLift();
		// A cat at the claw's position when the lift fires counts as a catch, so the claw stays
		// closed.
		cat.transform.position = claw.transform.position;
		Trigger("LiftTrigger");
		Assert.True(claw.isClawClosed);
		cat.transform.position = new Vector3(-30, 48, 0);
		Trigger("LiftTrigger");
		Frames(10);
		// Without the catch this would be a second miss and the walls would move; they stay, so
		// the catch reset the count.
		Assert.Equal(-29, claw.leftWall.transform.position.x);
	}
	
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheGripFollowsTheClosedFlag(bool closed)
	{
		claw.isClawClosed = closed;
		Frames(1);
		// JointMotor2D is a struct, so this is a copy taken after the frame has set the motor.
		JointMotor2D left = GameObject.Find("ClawLeft").GetComponent<HingeJoint2D>().motor;
		HingeJoint2D right = GameObject.Find("ClawRight").GetComponent<HingeJoint2D>();
		Assert.Equal(closed ? -400 : 400, left.motorSpeed);
		Assert.Equal(closed ? 400 : -400, right.motor.motorSpeed);
		Assert.True(right.useMotor);
	}
	
	[Fact]
	public void TheTopTriggerEliminatesTheCaughtCatAndEndsTheRound()
	{
		Controller player = new Controller().Join();
		StartRound();
		GameObject cat = Cats()[0];
		DropAndLift();
		cat.transform.position = claw.transform.position;
		Trigger("TopTrigger");
		Assert.False(cat.activeSelf);
		Until(() => player.Got("dead") != null);
		Assert.True(claw.isOver);
		Assert.False(main.isInProgress);
		Assert.Null(player.Got("winner"));
	}
	
	[Fact]
	public void OnlyALiftingClawEliminatesAndTheLastCatWins()
	{
		Controller caught = new Controller().Join();
		Controller survivor = new Controller().Join();
		StartRound();
		List<GameObject> cats = Cats();
		cats[0].transform.position = claw.transform.position;
		// Before any drop, the top trigger leaves the cat in play.
		Trigger("TopTrigger");
		Frames(1);
		Assert.True(cats[0].activeSelf);
		
		DropAndLift();
		cats[0].transform.position = claw.transform.position;
		Trigger("TopTrigger");
		Until(() => survivor.Got("winner") != null);
		Assert.NotNull(caught.Got("dead"));
		Assert.Null(survivor.Got("dead"));
		Assert.True(cats[1].activeSelf);
	}
	
	[Fact]
	public void GameOverDropsTheFishAndSpaceRestarts()
	{
		Assert.False(claw.Win.activeSelf);
		Engine.Press(KeyCode.W);
		Frames(2);
		Assert.True(claw.RestartText.activeSelf);
		Assert.True(claw.Win.activeSelf);
		// Nine Fish(Clone) copies are expected within 1.5 of (0, 49), counted among the scene's
		// roots.
		Assert.Equal(9, Engine.scene.FindAll(g => g.name == "Fish(Clone)" && (g.transform.position - new Vector3(0, 49, 0)).magnitude < 1.5f).Count);
		Assert.True(claw.isClawClosed);
		claw.transform.position = new Vector3(0, 20, 0);
		Frames(1);
		Assert.False(claw.isClawClosed);
		
		Engine.Press(KeyCode.Space);
		// Application.LoadLevel only sets a flag, and Engine rebuilds level 0 at the end of this
		// frame, so Find then sees a new MainScript.
		Frames(1);
		Assert.True(GameObject.Find("Title").activeSelf);
		Assert.NotSame(main, GameObject.Find("Main").GetComponent<MainScript>());
		// The dropped scene's game still holds its socket: close it, and start the new one's.
		main.gameObject.SendMessage("OnApplicationQuit");
		Frames(1);
	}
	
	[Fact]
	public void QuitClosesTheSocket()
	{
		new Controller().Join();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		// Debug.Log writes to Console.Out, so the output is captured here to watch for the
		// socket's close message.
		Console.SetOut(log);
		Engine.Quit();
		Until(() => log.ToString().Contains("socket closed"));
		Console.SetOut(console);
	}
}
