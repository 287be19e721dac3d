// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, the component queries, messages and the Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool keepOnLoad;
		[NonSerialized] internal bool isAsset;
		[NonSerialized] bool selfActive = true;
		[NonSerialized] Transform cachedTransform;
		string tagName = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, null)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
			AttachTransform(rect ? new RectTransform() : new Transform());
			Engine.Register(this);
			if(components != null)
			{
				foreach(Type type in components)
				{
					if(type != typeof(RectTransform) && type != typeof(Transform))
						AddComponent(type);
				}
			}
		}

		internal GameObject(bool asset, string name)
		{
			this.name = name;
			isAsset = asset;
		}

		internal void AttachTransform(Transform t)
		{
			t.go = this;
			if((object)cachedTransform != null)
			{
				components.Remove(cachedTransform);
				cachedTransform.MoveTo(t);
				cachedTransform.MarkDestroyed();
			}
			components.Insert(0, t);
			cachedTransform = t;
		}

		public Transform transform
		{
			get { return cachedTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Light light
		{
			get { return GetComponent<Light>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public GUIText guiText
		{
			get { return GetComponent<GUIText>(); }
		}

		public string tag
		{
			get { return tagName; }
			set { tagName = value; }
		}

		public bool CompareTag(string tag)
		{
			return tagName == tag;
		}

		public bool activeSelf
		{
			get { return selfActive; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for(Transform t = cachedTransform; (object)t != null; t = t.parentTransform)
				{
					if(!t.go.selfActive)
						return false;
				}
				return true;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if(selfActive == value)
				return;
			bool wasActive = activeInHierarchy;
			selfActive = value;
			if(wasActive != activeInHierarchy)
				Engine.OnHierarchyActiveChanged(this, !wasActive);
		}

		public void SetActiveRecursively(bool state)
		{
			foreach(Transform child in transform)
				child.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type type = typeof(GameObject).Assembly.GetType("UnityEngine." + className);
			foreach(System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if(type == null)
					type = assembly.GetType(className);
			}
			return AddComponent(type);
		}

		public Component GetComponent(Type type)
		{
			foreach(Component component in components)
			{
				if(type.IsInstanceOfType(component) && !component.isDestroyed)
					return component;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach(Component component in components)
			{
				if(component.GetType().Name == type && !component.isDestroyed)
					return component;
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			CollectComponents(type, found);
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c);
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		void CollectComponents(Type type, List<Component> found)
		{
			foreach(Component component in components)
			{
				if(type.IsInstanceOfType(component) && !component.isDestroyed)
					found.Add(component);
			}
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if(!includeInactive && !activeInHierarchy)
				return;
			CollectComponents(type, found);
			foreach(Transform child in transform)
				child.gameObject.CollectInChildren(type, includeInactive, found);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] found = GetComponentsInChildren(type, includeInactive);
			return found.Length > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public Component GetComponentInParent(Type type)
		{
			for(Transform t = transform; (object)t != null; t = t.parentTransform)
			{
				Component component = t.gameObject.GetComponent(type);
				if((object)component != null)
					return component;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			for(Transform t = transform; (object)t != null; t = t.parentTransform)
			{
				if(includeInactive || t.gameObject.activeInHierarchy)
					t.gameObject.CollectComponents(type, found);
			}
			return found.ToArray();
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInParent(typeof(T), includeInactive), c => (T)(object)c);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value);
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for(Transform t = transform; (object)t != null; t = t.parentTransform)
				received |= Messages.SendToObject(t.gameObject, methodName, value);
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object parameter)
		{
			if(!activeInHierarchy)
				return false;
			bool received = Messages.SendToObject(this, methodName, parameter);
			foreach(Transform child in transform)
				received |= child.gameObject.Broadcast(methodName, parameter);
			return received;
		}

		public static GameObject Find(string name)
		{
			foreach(GameObject go in Engine.SceneObjects())
			{
				if(!go.activeInHierarchy)
					continue;
				if(name.IndexOf('/') < 0)
				{
					if(go.name == name)
						return go;
				}
				else if((object)go.transform.parentTransform == null)
				{
					string path = name.TrimStart('/');
					int slash = path.IndexOf('/');
					if(go.name != path.Substring(0, slash))
						continue;
					Transform found = go.transform.Find(path.Substring(slash + 1));
					if((object)found != null && found.gameObject.activeInHierarchy)
						return found.gameObject;
				}
			}
			return null;
		}
	}
}
