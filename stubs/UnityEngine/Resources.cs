// Stand-in for UnityEngine.Resources (Unity engine): loads from the Resources folder next to the game's assembly. Text data (.txt, .json, .bytes, ...) loads as TextAsset, a prefab (.prefab, see Prefab.cs) as a GameObject, or as the component of its root object when a component type is asked; art is never shipped, so a texture, sound, material or other art asset loads as a blank placeholder of the asked type, and an image placeholder file (.png, ...) loads untyped as a blank Texture2D.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] imageExtensions = { ".png", ".jpg", ".tga", ".psd" };
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static void Reset()
		{
			loaded.Clear();
		}

		static string FindFile(string path, string[] extensions)
		{
			string basePath = Path.Combine(EngineHost.resourcesPath, path);
			foreach(string extension in extensions)
			{
				if(File.Exists(basePath + extension))
					return basePath + extension;
			}
			return null;
		}

		static bool IsArt(Type type)
		{
			return type.Assembly == typeof(Object).Assembly && !type.IsAbstract
				&& !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(TextAsset)
				&& type != typeof(Object) && !typeof(ScriptableObject).IsAssignableFrom(type);
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if(loaded.TryGetValue(key, out asset) && asset != null)
				return asset;
			asset = null;
			if(systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindFile(path, textExtensions);
				if(file != null)
				{
					TextAsset text = new TextAsset();
					text.data = File.ReadAllBytes(file);
					asset = text;
				}
			}
			else if(IsArt(systemTypeInstance))
				asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
			if(asset == null && systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) && FindFile(path, imageExtensions) != null)
				asset = new Texture2D();
			if(asset == null && systemTypeInstance.IsAssignableFrom(typeof(GameObject)) && File.Exists(Path.Combine(EngineHost.resourcesPath, path) + Prefab.extension))
				asset = Prefab.Read(Path.Combine(EngineHost.resourcesPath, path) + Prefab.extension, Path.GetFileName(path));
			if(asset == null && typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				GameObject prefab = Load(path, typeof(GameObject)) as GameObject;
				return prefab == null ? null : prefab.GetComponent(systemTypeInstance);
			}
			if(asset == null)
				return null;
			asset.name = Path.GetFileName(path);
			loaded[key] = asset;
			return asset;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string folder = Path.Combine(EngineHost.resourcesPath, path);
			if(Directory.Exists(folder))
			{
				string[] files = Directory.GetFiles(folder);
				Array.Sort(files, StringComparer.Ordinal);
				foreach(string file in files)
				{
					Object asset = Load(Path.Combine(path, Path.GetFileNameWithoutExtension(file)), systemTypeInstance);
					if(asset != null && !found.Contains(asset))
						found.Add(asset);
				}
			}
			return found.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>(Object.FindObjectsOfType(type));
			foreach(Object asset in loaded.Values)
			{
				if(type.IsInstanceOfType(asset) && !found.Contains(asset))
					found.Add(asset);
			}
			return found.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach(KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(loaded))
			{
				if(ReferenceEquals(pair.Value, assetToUnload))
					loaded.Remove(pair.Key);
			}
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation(true);
		}
	}
}
