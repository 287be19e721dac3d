// Stand-in for LevelSerializer (whydoidoit's Unity Serializer, with the game's additions): saves the running level as text and restores it. A save holds the level's name, the save-game version, and each object holding a StoreInformation: its name, the prefab it was made from, its parent, local transform and activity, and the state of its components by the plugin's rules and the game's save-game attributes (SaveGameRules). A restore loads the level anew, matches its stored objects by their place in the hierarchy (destroying those the save no longer has) or makes them again from their prefabs, puts their state back and sends them OnDeserialized. Running RadicalRoutines are not stored.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;

public static class LevelSerializer
{
	// The level's stored state as text, into the text kept under "_SAVE_GAME_" (the game encrypts it); and back
	public static Func<string, string> storeLevel = level => level;
	public static Func<string, string> restoreLevel = level => level;

	// Whether objects are being brought back from a saved level (their Awake and Start then skip fresh setup): from the
	// restore's start until the OnDeserialized messages have been sent, a frame after the objects were made
	public static bool IsDeserializing { get; internal set; }

	// Set at the start of a restore; cleared when a save is refused or a stored object cannot be put back, or by the game
	// when a restored object fails its checks (in its OnDeserialized): the restore is then given up (Deserialized is not raised)
	public static bool successDeserializing = true;

	// Raised once a restored level is complete
	public static event Action Deserialized;

	// The whole level as text
	public static string SerializeLevel()
	{
		List<GameObject> stored = StoredObjects();
		StateWriter writer = new StateWriter(new SavedObjects(stored));
		JArray objects = new JArray();
		foreach(GameObject go in stored)
		{
			Transform t = go.transform;
			StoreInformation store = go.GetComponent<StoreInformation>();
			JObject entry = new JObject();
			entry["name"] = go.name;
			entry["path"] = Radical.GetFullName(go);
			entry["prefab"] = store.prefab;
			entry["parent"] = t.parent == null ? null : Radical.GetFullName(t.parent.gameObject);
			entry["active"] = go.activeSelf;
			entry["position"] = writer.Write(t.localPosition, typeof(Vector3));
			entry["rotation"] = writer.Write(t.localRotation, typeof(Quaternion));
			entry["scale"] = writer.Write(t.localScale, typeof(Vector3));
			JArray components = new JArray();
			foreach(Component component in go.GetComponents(typeof(Component)))
			{
				if(!SaveGameRules.StoresComponent(store, component))
					continue;
				JObject state = new JObject();
				state["type"] = TypeNames.Name(component.GetType());
				state["state"] = writer.WriteComponent(component);
				components.Add(state);
			}
			entry["components"] = components;
			objects.Add(entry);
		}
		JObject level = new JObject();
		level["version"] = LevelData.saveGameVersion;
		level["level"] = Application.loadedLevelName;
		level["objects"] = objects;
		return storeLevel(level.ToString(Formatting.None));
	}

	// Loads the saved level and brings its stored objects back, over the next frames. A save that cannot be read, or
	// one from another save-game version, is refused: nothing is loaded
	public static void LoadSavedLevel(string data)
	{
		JObject level = null;
		try
		{
			level = JObject.Parse(restoreLevel(data));
		}
		catch(Exception e)
		{
			Debug.LogError("LevelSerializer: the saved level cannot be read: " + e.Message);
		}
		if(level != null && (int?)level["version"] != LevelData.saveGameVersion)
		{
			Debug.LogError("LevelSerializer: the saved level is of save-game version " + level["version"] + ", not " + LevelData.saveGameVersion + ": it is not restored");
			level = null;
		}
		if(level == null)
		{
			successDeserializing = false;
			return;
		}
		IsDeserializing = true;
		successDeserializing = true;
		GameObject loader = new GameObject("LevelLoader");
		UnityEngine.Object.DontDestroyOnLoad(loader);
		loader.AddComponent<LevelLoader>().level = level;
		Application.LoadLevel((string)level["level"]);
	}

	// The objects holding a StoreInformation, inactive ones below active roots included, in the scene's order
	static List<GameObject> StoredObjects()
	{
		List<GameObject> found = new List<GameObject>();
		HashSet<Transform> roots = new HashSet<Transform>();
		foreach(Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			if(!roots.Add(t.root))
				continue;
			foreach(Component store in t.root.GetComponentsInChildren(typeof(StoreInformation), true))
				found.Add(store.gameObject);
		}
		return found;
	}

	public class LevelData
	{
		// The save format the running game writes and accepts
		public static int saveGameVersion;
	}

	// Brings the stored objects of a loading level back once the level has loaded and its objects have started
	sealed class LevelLoader : MonoBehaviour
	{
		internal JObject level;

		void OnLevelWasLoaded(int index)
		{
			StartCoroutine(Restore());
		}

		// the restore is over when its loader goes, finished or not
		void OnDestroy()
		{
			IsDeserializing = false;
		}

		IEnumerator Restore()
		{
			yield return null;
			JArray entries = (JArray)level["objects"];
			GameObject[] restored = new GameObject[entries.Count];
			List<GameObject> unclaimed = StoredObjects();
			for(int i = 0; i < entries.Count; i++)
				restored[i] = Find((JObject)entries[i], unclaimed);
			foreach(GameObject go in unclaimed)
				DestroyImmediate(go);

			StateReader reader = new StateReader(new SavedObjects(restored));
			for(int i = 0; i < entries.Count; i++)
			{
				if(restored[i] != null)
					Place(restored[i], (JObject)entries[i], reader, restored);
			}
			for(int i = 0; i < entries.Count; i++)
			{
				if(restored[i] != null)
					PutBackState(restored[i], (JArray)entries[i]["components"], reader);
			}
			for(int i = 0; i < entries.Count; i++)
			{
				if(restored[i] != null)
					restored[i].SetActive((bool)entries[i]["active"]);
			}

			// the objects just made start while the level is still being restored
			yield return null;
			foreach(GameObject go in restored)
			{
				if(go != null)
					go.SendMessage("OnDeserialized", SendMessageOptions.DontRequireReceiver);
			}
			IsDeserializing = false;
			if(successDeserializing)
			{
				if(Deserialized != null)
					Deserialized();
			}
			else
				Debug.LogError("LevelSerializer: the restored level failed its checks: the restore is given up");
			Destroy(gameObject);
		}

		// The level's own object at the stored place, else one made again from its prefab, else a new one
		static GameObject Find(JObject entry, List<GameObject> unclaimed)
		{
			string prefab = (string)entry["prefab"];
			if(!string.IsNullOrEmpty(prefab))
			{
				GameObject asset = Resources.Load(prefab, typeof(GameObject)) as GameObject;
				if(asset != null)
					return (GameObject)Instantiate(asset);
				Debug.LogError("LevelSerializer: no prefab " + prefab + " to make '" + entry["name"] + "' again");
				successDeserializing = false;
				return null;
			}
			string path = (string)entry["path"];
			GameObject found = unclaimed.Find(go => Radical.GetFullName(go) == path);
			if(found != null)
			{
				unclaimed.Remove(found);
				return found;
			}
			GameObject made = new GameObject((string)entry["name"]);
			made.AddComponent<StoreInformation>();
			return made;
		}

		static void Place(GameObject go, JObject entry, StateReader reader, GameObject[] restored)
		{
			go.name = (string)entry["name"];
			string parentPath = (string)entry["parent"];
			Transform parent = null;
			if(parentPath != null)
			{
				// a stored object of that place first, else the level's object there
				GameObject stored = Array.Find(restored, r => r != null && Radical.GetFullName(r) == parentPath);
				if(stored != null)
					parent = stored.transform;
				else
					parent = Array.Find(FindObjectsOfType<Transform>(), t => Radical.GetFullName(t.gameObject) == parentPath);
			}
			Transform transform = go.transform;
			if(transform.parent != parent)
				transform.SetParent(parent, false);
			object position = reader.Read(entry["position"], typeof(Vector3));
			object rotation = reader.Read(entry["rotation"], typeof(Quaternion));
			object scale = reader.Read(entry["scale"], typeof(Vector3));
			if(position is Vector3)
				transform.localPosition = (Vector3)position;
			if(rotation is Quaternion)
				transform.localRotation = (Quaternion)rotation;
			if(scale is Vector3)
				transform.localScale = (Vector3)scale;
		}

		// Each stored component's state put into the object's component of that type (the k-th stored into the k-th), added when missing
		static void PutBackState(GameObject go, JArray components, StateReader reader)
		{
			Dictionary<Type, int> seen = new Dictionary<Type, int>();
			foreach(JObject stored in components)
			{
				Type type = TypeNames.Resolve((string)stored["type"]);
				if(type == null || !typeof(Component).IsAssignableFrom(type))
				{
					Debug.LogError("LevelSerializer: no component type " + stored["type"] + " to restore on '" + go.name + "'");
					successDeserializing = false;
					continue;
				}
				int index;
				seen.TryGetValue(type, out index);
				seen[type] = index + 1;
				Component[] present = go.GetComponents(type);
				Component component = index < present.Length ? present[index] : go.AddComponent(type);
				try
				{
					reader.ReadInto(stored["state"], component);
				}
				catch(Exception e)
				{
					Debug.LogException(e);
					successDeserializing = false;
				}
			}
		}
	}
}
