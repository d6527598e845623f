// Stand-in for the Unity host: the scene, the frame loop and the keys. Each frame sends Start (once,
// before a behaviour's first Update), FixedUpdate and Update to the behaviours of the active objects,
// then goes on with the coroutines. A frame is one fixed step of 0.02 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		public const float step = 0.02f;
		
		public static List<GameObject> scene = new List<GameObject>();
		internal static List<IEnumerator> routines = new List<IEnumerator>();
		internal static KeyCode? key;
		internal static bool reload;
		private static Queue<KeyCode> pressed = new Queue<KeyCode>();
		private static Action level0;
		
		// Builds level 0 with the given builder, as a fresh scene.
		public static void Load(Action level)
		{
			level0 = level;
			scene.Clear();
			routines.Clear();
			pressed.Clear();
			level0();
		}
		
		// Takes an object out of the scene, as a prefab: Find does not see it and the loop does not run it.
		public static void Prefab(GameObject prefab)
		{
			scene.Remove(prefab);
		}
		
		// The key is down in one of the frames to come, one key a frame.
		public static void Press(KeyCode pressedKey)
		{
			lock(pressed)
			{
				pressed.Enqueue(pressedKey);
			}
		}
		
		internal static List<GameObject> Active()
		{
			List<GameObject> active = new List<GameObject>();
			foreach(GameObject root in scene.ToArray())
			{
				AddActive(root.transform, active);
			}
			return active;
		}
		
		private static void AddActive(Transform from, List<GameObject> active)
		{
			if(from.gameObject.activeSelf)
			{
				active.Add(from.gameObject);
				foreach(Transform child in from.children)
				{
					AddActive(child, active);
				}
			}
		}
		
		private static List<MonoBehaviour> Behaviours()
		{
			return Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
		}
		
		public static void Frame()
		{
			lock(pressed)
			{
				key = pressed.Count > 0 ? pressed.Dequeue() : (KeyCode?) null;
			}
			List<MonoBehaviour> behaviours = Behaviours();
			foreach(MonoBehaviour behaviour in behaviours.FindAll(b => !b.started))
			{
				behaviour.started = true;
				behaviour.Call("Start");
			}
			behaviours.ForEach(b => b.Call("FixedUpdate"));
			behaviours.ForEach(b => b.Call("Update"));
			foreach(IEnumerator routine in routines.ToArray())
			{
				if(!routine.MoveNext())
				{
					routines.Remove(routine);
				}
			}
			if(reload)
			{
				reload = false;
				Load(level0);
			}
		}
		
		// Closing the game: every behaviour gets OnApplicationQuit.
		public static void Quit()
		{
			Behaviours().ForEach(b => b.Call("OnApplicationQuit"));
		}
		
		// Runs the frames at real-time pace until Ctrl+C; keys come from the console.
		public static void Run(Action level)
		{
			bool quit = false;
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				quit = true;
			};
			new Thread(() =>
			{
				int typed;
				while((typed = Console.IsInputRedirected ? Console.In.Read() : Console.ReadKey(true).KeyChar) >= 0)
				{
					if(typed == ' ')
					{
						Press(KeyCode.Space);
					}
					if(typed == 'w' || typed == 'W')
					{
						Press(KeyCode.W);
					}
				}
			}) { IsBackground = true }.Start();
			Load(level);
			while(!quit)
			{
				Frame();
				Thread.Sleep(TimeSpan.FromSeconds(step));
			}
			Quit();
		}
	}
}
