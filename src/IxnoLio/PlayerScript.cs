/*
 * Holds one connected controller's id and its latest angle and length, and passes them to its cat
 * every frame once spawned.
 */
using UnityEngine;

namespace IxnoLio {
	public class PlayerScript : MonoBehaviour {
	
		public string id;
		
		public float angle;
		public float length;
		
		public GameObject cat;
		private CatScript catScript;
		
		public UnityEngine.Object catPrefab;
		public bool isSpawned;
		public bool isDead = false;
		
		public int character;
		
		// Update is called once per frame
		public void Update () {
			if(isSpawned)
			{
				catScript.UpdateControls(angle, length);
			}
		}
	
		/// <summary>
		/// The character index sets both the grid position and the material.
		/// </summary>
		public void Spawn(int _character)
		{
			character = _character;
			isSpawned = true;
			
			angle = 0.0f;
			length = 0.0f;
			
			// Positions follow a 16-column grid with spacing 4. Character 17 gives x = -30 + 4 * 1
			// = -26 and y = 48 + 4 * 1 = 52.
			cat = (GameObject) Instantiate(catPrefab, new Vector3(-30 + 4 * (_character % 16), 48 + 4 * Mathf.FloorToInt(_character / 16), 0), Quaternion.identity);
						
			// Builds a two-digit resource name, so 7 loads "Mat07" and 12 loads "Mat12".
			string name = "Mat";
			
			if(character < 10)
			{
				name += "0";
			}
			
			name += character;
			
			cat.renderer.material = Resources.Load(name, typeof(Material)) as Material;
			
			catScript = cat.GetComponent<CatScript>();
		}
		
		/// <summary>
		/// Only marks the player dead. MainScript deactivates the cat itself.
		/// </summary>
		public void Kill()
		{
			isDead = true;
		}
	}
}
