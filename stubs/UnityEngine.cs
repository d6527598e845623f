// Stand-in for the Unity 4 engine: only the types and members that the scripts use, as plain C#.
// There is no renderer, no gravity and no collision or trigger detection; Engine.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
		
		public static Object Instantiate(Object original)
		{
			Transform from = ((GameObject) original).transform;
			return Instantiate(original, from.position, from.rotation);
		}
		
		// Clones the object with its children and components into the running scene.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject clone = ((GameObject) original).Clone();
			clone.name = original.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return clone;
		}
	}
	
	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		public bool activeSelf = true;
		
		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Engine.scene.Add(this);
		}
		
		public Transform transform
		{
			get { return (Transform) components[0]; }
		}
		
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}
		
		public static GameObject Find(string name)
		{
			return Engine.Active().Find(g => g.name == name);
		}
		
		public void SetActive(bool value)
		{
			activeSelf = value;
		}
		
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
		
		public T GetComponent<T>() where T : Component
		{
			return (T) components.Find(c => c is T);
		}
		
		// Calls the message on every behaviour of the object, found by name, private ones too.
		public void SendMessage(string methodName, object value = null)
		{
			foreach(Component component in components.ToArray())
			{
				if(component is MonoBehaviour)
				{
					((MonoBehaviour) component).Call(methodName, value);
				}
			}
		}
		
		internal GameObject Clone()
		{
			GameObject clone = new GameObject(name);
			clone.activeSelf = activeSelf;
			for(int i = 1; i < components.Count; i++)
			{
				clone.components.Add(components[i].Clone(clone));
			}
			clone.transform.localPosition = transform.localPosition;
			clone.transform.rotation = transform.rotation;
			foreach(Transform child in transform.children)
			{
				child.gameObject.Clone().transform.parent = clone.transform;
			}
			return clone;
		}
	}
	
	public class Component : Object
	{
		public GameObject gameObject;
		
		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}
		
		public Transform transform
		{
			get { return gameObject.transform; }
		}
		
		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
		
		internal virtual Component Clone(GameObject owner)
		{
			// Reference fields are copied as they are, so a script's link into the original
			// hierarchy is not remapped to the clone as Unity remaps it.
			Component clone = (Component) MemberwiseClone();
			clone.gameObject = owner;
			return clone;
		}
	}
	
	public class MonoBehaviour : Component
	{
		internal bool started;
		
		/// <summary>
		/// What the routine yields is never read, so every yield, even a WaitForSeconds, waits one
		/// frame, unlike Unity.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			if(routine.MoveNext())
			{
				Engine.routines.Add(routine);
			}
		}
		
		internal void Call(string methodName, object value = null)
		{
			var method = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if(method != null)
			{
				method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { value });
			}
		}
	}
	
	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion rotation;
		internal List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		
		public Transform parent
		{
			get { return parentTransform; }
			// The localPosition is kept, so the world position shifts, unlike Unity, which keeps
			// the world position; a null parent throws here, and the old parent keeps the child in
			// its list.
			set
			{
				Engine.scene.Remove(gameObject);
				value.children.Add(this);
				parentTransform = value;
			}
		}
		
		public Vector3 position
		{
			// Only the parent's position is added; its rotation and scale are ignored, unlike
			// Unity.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}
		
		public Transform Find(string name)
		{
			return children.Find(c => c.name == name);
		}
	}
	
	public struct Vector2
	{
		public float x;
		public float y;
		
		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}
	
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;
		
		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		public float magnitude
		{
			get { return Mathf.Sqrt(x * x + y * y + z * z); }
		}
		
		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}
		
		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}
		
		public static Vector3 operator *(float d, Vector3 a)
		{
			return new Vector3(d * a.x, d * a.y, d * a.z);
		}
		
		public static Vector3 operator /(Vector3 a, float d)
		{
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}
	}
	
	// Only turns about one axis are used (2D), so the rotation is kept as its Euler angles.
	public struct Quaternion
	{
		public static Quaternion identity;
		public Vector3 eulerAngles;
		
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			return new Quaternion { eulerAngles = angle * axis };
		}
	}
	
	public static class Mathf
	{
		public const float PI = (float) Math.PI;
		public const float Deg2Rad = PI / 180;
		
		public static float Sqrt(float f) { return (float) Math.Sqrt(f); }
		public static float Sin(float f) { return (float) Math.Sin(f); }
		public static float Cos(float f) { return (float) Math.Cos(f); }
		public static int FloorToInt(float f) { return (int) Math.Floor(f); }
		public static int RoundToInt(float f) { return (int) Math.Round(f); }
	}
	
	public static class Random
	{
		private static System.Random generator = new System.Random();
		
		public static float value
		{
			get { return (float) generator.NextDouble(); }
		}
	}
	
	public static class Time
	{
		/// <summary>
		/// Fixed at 0.02 s, unlike Unity, where Update gets each frame's real time.
		/// </summary>
		public const float deltaTime = Engine.step;
	}
	
	public enum KeyCode { Space, W }
	
	public static class Input
	{
		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.key == key;
		}
	}
	
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}
	
	public static class Application
	{
		public static bool runInBackground;
		public static string dataPath = AppContext.BaseDirectory;
		
		/// <summary>
		/// The index is ignored: level 0 is rebuilt at the end of the frame.
		/// </summary>
		public static void LoadLevel(int index)
		{
			Engine.reload = true;
		}
	}
	
	public static class Resources
	{
		// Any file of that name in dataPath/Resources, whatever its extension.
		public static Object Load(string path, Type systemTypeInstance)
		{
			if(Directory.GetFiles(Path.Combine(Application.dataPath, "Resources"), path + ".*").Length == 0)
			{
				return null;
			}
			// A new blank object of the type, not the stored asset that Unity loads; only its name
			// is set.
			Object found = (Object) Activator.CreateInstance(systemTypeInstance);
			found.name = path;
			return found;
		}
	}
	
	// Reads a file: URL at once; a coroutine that yields it goes on in the next frame.
	public class WWW
	{
		public string text;
		
		public WWW(string url)
		{
			text = File.ReadAllText(url.Substring("file:".Length));
		}
	}
	
	public class TextMesh : Component
	{
		public string text;
	}
	
	public class AudioSource : Component
	{
		public bool isPlaying;
		
		public void Play() { isPlaying = true; }
		/// <summary>
		/// The delay is ignored, so the source counts as playing at once.
		/// </summary>
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
	
	public class Mesh
	{
		private Vector3[] points = new Vector3[0];
		
		public Vector3[] vertices
		{
			get { return (Vector3[]) points.Clone(); }
			set { points = (Vector3[]) value.Clone(); }
		}
		
		public void RecalculateBounds()
		{
		}
	}
	
	public class MeshFilter : Component
	{
		public Mesh mesh;
		
		internal override Component Clone(GameObject owner)
		{
			MeshFilter clone = (MeshFilter) base.Clone(owner);
			clone.mesh = new Mesh { vertices = mesh.vertices };
			return clone;
		}
	}
	
	public class Material : Object
	{
	}
	
	public class Renderer : Component
	{
		public Material material;
	}
	
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		
		// Mass 1: a force changes the velocity by force x step.
		public void AddForce(Vector2 force)
		{
			velocity = new Vector2(velocity.x + force.x * Time.deltaTime, velocity.y + force.y * Time.deltaTime);
		}
	}
	
	public class Collider2D : Component
	{
	}
	
	public class SpringJoint2D : Component
	{
		public float distance;
	}
	
	public struct JointMotor2D
	{
		public float motorSpeed;
		public float maxMotorTorque;
	}
	
	public class HingeJoint2D : Component
	{
		public JointMotor2D motor;
		public bool useMotor;
	}
}
