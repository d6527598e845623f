/*
 * Runs the game host. It reads a server address from Resources/ip.txt and joins a socket.io server
 * as the "game" client. It then turns controller messages into player objects and control values.
 * Start launches the WaitForIP coroutine, which attaches the socket handlers and connects. The
 * message handler and Update share the player ID list under one lock. Update adds one player
 * object per frame, spawns cats, and runs the title, countdown and round start. The claw calls
 * killCats and isClawEmpty to decide catches and the winner.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SocketIOClient;
using IxnoLio;

public class MainScript : MonoBehaviour {	
	
	SocketIOClient.Client socket;
	
	private List<string> playerIDs;
	private List<GameObject> players;
	private List<PlayerScript> playerScripts;
	
	public UnityEngine.Object player;
	private GameObject killPoint;
	
	public bool isInProgress = false;
	private bool isTitle = true;
	
	private GameObject sphere;
	private GameObject clawLeft;
	private GameObject clawRight;
	
	public GameObject boyGraphic;
	
	private float startWait = 0;
	
	public GameObject music;
	public GameObject coin;
	public GameObject chime;
	
	public GameObject connect;
	private float connectTarget = 24;
	
	public GameObject title;
	
	/// <summary>
	/// Writes the selector into the given object before sending, so the caller's JSON is changed.
	/// </summary>
	private void Emit(string _selector, JSON _json)
	{
		_json["selector"] = _selector;
		socket.Send(_json.serialized);
	}
	
	private void Send(string _selector)
	{
		Emit(_selector, new JSON ());
	}
	
	// Use this for initialization
	void Start () {
		// Keeps the game updating while the window is unfocused.
		Application.runInBackground = true;
		
		file = "file:" + Application.dataPath;
		file = Path.Combine(file, "Resources");
		file = Path.Combine (file, "ip.txt");
		
		www = new WWW(file);
		StartCoroutine(WaitForIP());
		
		killPoint = GameObject.Find("Sphere");
		
		playerIDs = new List<string>();
		players = new List<GameObject>();
		playerScripts = new List<PlayerScript>();
		
		boyGraphic.SetActive(false);
	}

	private string file;
	private string url;
	private WWW www;
	public GameObject ipText;
	/// <summary>
	/// Waits for the file read before building the URL.
	/// </summary>
	public System.Collections.IEnumerator WaitForIP()
	{
		yield return www;
		// The file text, without the line break it may end with, is the host, port 80.
		url = "http://" + www.text.Trim() + ":80";
		ipText.GetComponent<TextMesh>().text = www.text.Trim();
		Debug.Log(url);
		
		// Handlers are attached before Connect so no event is missed.
		socket = new Client(url);
		socket.Opened += SocketOpened;
		socket.Message += SocketMessage;
		socket.SocketConnectionClosed += SocketConnectionClosed;
		socket.Error += SocketError;
		
		socket.Connect();
	}
	
	private void SocketOpened(object sender, System.EventArgs e)
	{
		JSON obj = new JSON ();
		obj["clientType"] = "game";
		
		Emit("connection", obj);
	}
	
	private void SocketMessage(object sender, SocketIOClient.MessageEventArgs e)
	{		
		JSON data = new JSON ();
		data.serialized = e.Message.MessageText;
		
		string selector = data.ToString("selector");
		// Update reads and adds to the same lists on the main thread.
		lock(playerIDs)
		{
			if(selector == "connection")
			{
				// IDs are appended in join order, and their index serves as the character and player
				// slot. Late joiners still get a slot; overflow joiners are dropped.
				playerIDs.Add(data.ToString("id"));
			
				JSON json = new JSON ();
		
				// The newest ID gets "inprogress" during a round, "full" past 32, or otherwise its
				// index as character. For example, the third joiner gets 2.
				if(isInProgress)
				{
					json["to"] = playerIDs[playerIDs.Count - 1];
					Emit("inprogress", json);
				}
				else if(playerIDs.Count > 32)
				{
					json["to"] = playerIDs[playerIDs.Count - 1];
					Emit("full", json);
				}
				else
				{
					json["to"] = playerIDs[playerIDs.Count - 1];
					json["character"] = playerIDs.Count - 1;
					Emit("character", json);
				}
			
				// Removing the 33rd entry keeps the list at 32 or fewer.
				if(playerIDs.Count > 32)
				{
					playerIDs.RemoveAt(playerIDs.Count - 1);
				}
			}
		
			// Stores the values on the matching player. Its Update forwards them to the cat.
			if(selector == "update")
			{
				string id = data.ToString("id");
				float angle = data.ToFloat("angle");
				float length = data.ToFloat("length");
			
				for(int i = 0; i < players.Count; i++)
				{
					if(id == playerScripts[i].id)
					{
						playerScripts[i].angle = angle;
						playerScripts[i].length = length;
					}
				}
			}
		}
	}
	
	public void killCats()
	{
		for(int i = 0; i < playerScripts.Count; i++)
		{
			if(!playerScripts[i].isSpawned)
			{
				continue;
			}
			
			// Adding half the same position twice yields that position. The test is the distance
			// from the cat's "GameObject1" to the claw sphere.
			float distance = (playerScripts[i].cat.transform.Find("GameObject1").transform.position / 2 + playerScripts[i].cat.transform.Find("GameObject1").transform.position / 2 - killPoint.transform.position).magnitude;
		
			if(distance < 14.0f)
			{
				playerScripts[i].cat.SetActive(false);
				playerScripts[i].Kill();
				
				JSON json = new JSON ();
				json["to"] = playerIDs[i];
				Emit("dead", json);
			}
		}
		
		// A single survivor is told it won. Both zero and one survivor end the round.
		int total = 0;
		int lastAlive = -1;
		for(int i = 0; i < playerScripts.Count; i++)
		{
			if(playerScripts[i].isSpawned && playerScripts[i].cat.activeSelf)
			{
				total++;
				lastAlive = i;
			}
		}
		
		if(total == 0)
		{
			isInProgress = false;
			GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().isInProgress = false;
			GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().isOver = true;
		}
		if(total == 1)
		{
			isInProgress = false;
			GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().isInProgress = false;
			GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().isOver = true;
		
			JSON json = new JSON ();
			json["to"] = playerIDs[lastAlive];
			Emit("winner", json);
		}
	}
	
	/// <summary>
	/// Same 14-unit test as killCats. Returns false at the first living cat in range.
	/// </summary>
	public bool isClawEmpty()
	{
		for(int i = 0; i < playerScripts.Count; i++)
		{
			if(playerScripts[i].isSpawned && !playerScripts[i].isDead)
			{
				float distance = (playerScripts[i].cat.transform.Find("GameObject1").transform.position / 2 + playerScripts[i].cat.transform.Find("GameObject1").transform.position / 2 - killPoint.transform.position).magnitude;
		
				if(distance < 14.0f)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	private void SocketConnectionClosed(object sender, System.EventArgs e)
	{
		Debug.Log("socket closed");
	}
	
	private void SocketError(object sender, System.EventArgs e)
	{
		SocketIOClient.ErrorEventArgs error = e as SocketIOClient.ErrorEventArgs;
		Debug.Log("socket error: " + (error != null ? error.Message : e.ToString()));
	}
	
	// Update is called once per frame
	void Update () {
		// The countdown starts at 2.5 s when a round is requested. Crossing zero starts the round
		// and sends the claw down from the centre.
		if(startWait > 0)
		{
			startWait -= Time.deltaTime;
			if(startWait < 0)
			{
				isInProgress = true;
				Send("inProgress");
				chime.GetComponent<AudioSource>().PlayDelayed(0.0f);
				music.GetComponent<AudioSource>().PlayDelayed(0.5f);
				
				GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().isInProgress = true;
				GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().returnToCentre();
			}
		}
		
		// Creates at most one player object per frame and gives it the ID at the same index, so
		// playerScripts[i] matches playerIDs[i].
		lock(playerIDs)
		{
			if(playerIDs.Count > players.Count)
			{
				players.Add((GameObject) Instantiate(player));
				playerScripts.Add(players[players.Count - 1].GetComponent<PlayerScript>());
				playerScripts[playerScripts.Count - 1].id = playerIDs[playerScripts.Count - 1];
			}
		}
		
		// Outside the title and between rounds, each unspawned player gets its index as character.
		if(isTitle == false && players.Count <= 32 && isInProgress == false)
		{
			for(int i = 0; i < playerScripts.Count; i++)
			{
				if(playerScripts[i].isSpawned == false)
				{
					playerScripts[i].Spawn(i);
				}
			}
		}
		
		// The connect panel rises at 25 units per second until it reaches its target. Starting a
		// round raises the target to 60.
		if(connect.transform.position.y < connectTarget)
		{
			connect.transform.position = connect.transform.position + new Vector3(0, Time.deltaTime * 25.0f, 0);
		}
		
		// The first Space leaves the title. Later presses start the countdown when no round is
		// running.
		if(Input.GetKeyDown(KeyCode.Space))
		{
			if(isTitle == true)
			{
				title.SetActive(false);
				music.GetComponent<AudioSource>().Stop();
				isTitle = false;
			}
			else
			{
				if(!isInProgress)
				{
					connectTarget = 60.0f;
					coin.GetComponent<AudioSource>().Play();
					startWait = 2.5f;
					boyGraphic.SetActive(true);
				}
			}
		}
		
		// W ends the round at once.
		if(Input.GetKeyDown(KeyCode.W))
		{
			isInProgress = false;
			GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().isInProgress = false;
			GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>().isOver = true;
		}
	}
	
	void OnApplicationQuit()
	{
		if(socket != null)
		{
			socket.Close();
		}
	}	
}
