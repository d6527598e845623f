// The start: does the host's part and no more. Build makes the objects that the scripts look up or
// are handed, as the game's scene would hold them, and Main runs the stand-in's loop with it as level 0.
using System;
using UnityEngine;
using IxnoLio;

public static class Program
{
	public static void Build()
	{
		// The cat prefab: a mesh of four corners over eight joints around a 3 x 3 square.
		GameObject cat = new GameObject("Cat");
		cat.AddComponent<CatScript>();
		cat.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[4] };
		cat.AddComponent<Renderer>();
		for(int i = 0; i < 8; i++)
		{
			GameObject joint = new GameObject("GameObject" + i);
			joint.transform.parent = cat.transform;
			joint.transform.localPosition = new Vector3(1.5f * (float) Math.Round(1.4 * Math.Cos(i * Math.PI / 4)), 1.5f * (float) Math.Round(1.4 * Math.Sin(i * Math.PI / 4)), 0);
			joint.AddComponent<SpringJoint2D>().distance = 3.0f;
		}
		Engine.Prefab(cat);
		
		GameObject player = new GameObject("Player");
		player.AddComponent<PlayerScript>().catPrefab = cat;
		Engine.Prefab(player);
		
		MainScript main = new GameObject("Main").AddComponent<MainScript>();
		main.player = player;
		main.boyGraphic = new GameObject("BoyGraphic");
		main.music = Sound("Music");
		main.coin = Sound("Coin");
		main.chime = Sound("Chime");
		main.connect = new GameObject("Connect");
		main.title = new GameObject("Title");
		main.ipText = new GameObject("IpText");
		main.ipText.AddComponent<TextMesh>();
		// The title music plays from the scene's start.
		main.music.GetComponent<AudioSource>().Play();
		
		GameObject sphere = new GameObject("Sphere");
		ClawHorizontalScript claw = sphere.AddComponent<ClawHorizontalScript>();
		sphere.AddComponent<Rigidbody2D>();
		claw.leftWall = new GameObject("LeftWall");
		claw.leftWall.transform.position = new Vector3(-29, 0, 0);
		claw.rightWall = new GameObject("RightWall");
		claw.rightWall.transform.position = new Vector3(29, 0, 0);
		claw.Fish = new GameObject("Fish");
		Engine.Prefab(claw.Fish);
		claw.Win = new GameObject("Win");
		claw.RestartText = new GameObject("RestartText");
		claw.RestartText.SetActive(false);
		
		GameObject clawLeft = new GameObject("ClawLeft");
		clawLeft.AddComponent<ClawLeftScript>();
		clawLeft.AddComponent<HingeJoint2D>();
		GameObject clawRight = new GameObject("ClawRight");
		clawRight.AddComponent<ClawRightScript>();
		clawRight.AddComponent<HingeJoint2D>();
		
		foreach(string trigger in new string[] { "LeftTrigger", "RightTrigger", "DropTrigger", "LiftTrigger", "TopTrigger" })
		{
			new GameObject(trigger).AddComponent<Collider2D>();
		}
	}
	
	private static GameObject Sound(string name)
	{
		GameObject sound = new GameObject(name);
		sound.AddComponent<AudioSource>();
		return sound;
	}
	
	public static void Main()
	{
		Engine.Run(Build);
	}
}
