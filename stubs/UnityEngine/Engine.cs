// Part of the Unity engine stand-in: the scene's objects, the component lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), Invoke, coroutines, Destroy and level loads, run one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Engine
	{
		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string methodName;
			public float time;
		}

		class PendingDestroy
		{
			public Object target;
			public float time;
		}

		static List<GameObject> scene = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
		internal static string pendingLevel;
		internal static bool pendingLevelAdditive;
		internal static AsyncOperation pendingLevelOperation;

		internal static void Register(GameObject go)
		{
			scene.Add(go);
		}

		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> alive = new List<GameObject>(scene.Count);
			foreach(GameObject go in scene)
			{
				if(!go.isDestroyed)
					alive.Add(go);
			}
			return alive;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if(type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if(type == typeof(Transform))
				return go.transform;
			if(type == typeof(RectTransform))
			{
				if(!(go.transform is RectTransform))
					go.AttachTransform(new RectTransform());
				return go.transform;
			}
			foreach(RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach(Type required in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if(required != null && go.GetComponent(required) == null)
						AddComponent(go, required);
				}
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.go = go;
			go.components.Add(component);
			if(!go.isAsset && go.activeInHierarchy)
				Awaken(component);
			return component;
		}

		internal static void Awaken(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if(behaviour == null || behaviour.awoken)
				return;
			behaviour.awoken = true;
			Messages.Call(behaviour, "Awake", null, false);
			if(behaviour.enabled && !behaviour.isDestroyed && behaviour.gameObject.activeInHierarchy)
				SendEnable(behaviour);
		}

		static void SendEnable(MonoBehaviour behaviour)
		{
			if(behaviour.enableSent)
				return;
			behaviour.enableSent = true;
			Messages.Call(behaviour, "OnEnable", null, false);
		}

		static void SendDisable(MonoBehaviour behaviour)
		{
			if(!behaviour.enableSent)
				return;
			behaviour.enableSent = false;
			Messages.Call(behaviour, "OnDisable", null, false);
		}

		internal static void OnHierarchyActiveChanged(GameObject go, bool nowActive)
		{
			if(go.isAsset || go.isDestroyed)
				return;
			foreach(Component component in go.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if(behaviour == null || behaviour.isDestroyed)
					continue;
				if(nowActive)
				{
					if(!behaviour.awoken)
						Awaken(behaviour);
					else if(behaviour.enabled)
						SendEnable(behaviour);
				}
				else
				{
					SendDisable(behaviour);
					StopCoroutines(behaviour, c => true);
				}
			}
			foreach(Transform child in go.transform.children.ToArray())
			{
				if(child.gameObject.activeSelf)
					OnHierarchyActiveChanged(child.gameObject, nowActive);
			}
		}

		internal static void OnBehaviourEnabledChanged(Behaviour behaviour)
		{
			MonoBehaviour mono = behaviour as MonoBehaviour;
			if(mono == null || mono.isDestroyed || (object)mono.gameObject == null || mono.gameObject.isAsset || !mono.gameObject.activeInHierarchy)
				return;
			if(!mono.enabled)
				SendDisable(mono);
			else if(!mono.awoken)
				Awaken(mono);
			else
				SendEnable(mono);
		}

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
		{
			invokes.Add(new InvokeEntry { owner = owner, methodName = methodName, time = Time.time + time });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (methodName == null || e.methodName == methodName));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			return invokes.Exists(e => ReferenceEquals(e.owner, owner) && (methodName == null || e.methodName == methodName));
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if(routine == null)
				return null;
			if(owner.isDestroyed || (object)owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(owner, routine, methodName);
			coroutines.Add(coroutine);
			coroutine.lastStepFrame = Time.frameCount;
			coroutine.Step();
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach(Coroutine coroutine in coroutines)
			{
				if(ReferenceEquals(coroutine.owner, owner) && match(coroutine))
					coroutine.done = true;
			}
		}

		internal static void ScheduleDestroy(Object target, float delay)
		{
			pendingDestroys.Add(new PendingDestroy { target = target, time = Time.time + delay });
		}

		internal static void DestroyNow(Object target)
		{
			GameObject go = target as GameObject;
			if(go != null)
			{
				DestroyGameObject(go, true);
				return;
			}
			Component component = target as Component;
			if(component != null)
			{
				if(component is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				DestroyComponent(component);
				if((object)component.gameObject != null)
					component.gameObject.components.Remove(component);
				return;
			}
			target.MarkDestroyed();
		}

		static void DestroyGameObject(GameObject go, bool detach)
		{
			if(go.isDestroyed)
				return;
			if(!go.isAsset && go.activeInHierarchy)
			{
				foreach(Component component in go.components.ToArray())
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if(behaviour != null)
						SendDisable(behaviour);
				}
			}
			foreach(Component component in go.components.ToArray())
				DestroyComponent(component);
			foreach(Transform child in go.transform.children.ToArray())
				DestroyGameObject(child.gameObject, false);
			if(detach && (object)go.transform.parentTransform != null)
				go.transform.parentTransform.children.Remove(go.transform);
			go.MarkDestroyed();
			scene.Remove(go);
		}

		static void DestroyComponent(Component component)
		{
			if(component.isDestroyed)
				return;
			MonoBehaviour behaviour = component as MonoBehaviour;
			if(behaviour != null)
			{
				SendDisable(behaviour);
				StopCoroutines(behaviour, c => true);
				CancelInvoke(behaviour, null);
				if(behaviour.awoken)
					Messages.Call(behaviour, "OnDestroy", null, false);
			}
			component.MarkDestroyed();
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> found = new List<MonoBehaviour>();
			foreach(GameObject go in scene.ToArray())
			{
				if(go.isDestroyed || !go.activeInHierarchy)
					continue;
				foreach(Component component in go.components)
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if(behaviour != null && behaviour.enabled && !behaviour.isDestroyed)
						found.Add(behaviour);
				}
			}
			return found;
		}

		static void SendToActive(List<MonoBehaviour> behaviours, string message)
		{
			foreach(MonoBehaviour behaviour in behaviours)
			{
				if(behaviour.started && behaviour.isActiveAndEnabled)
					Messages.Call(behaviour, message, null, false);
			}
		}

		internal static void RunFrame()
		{
			Time.Advance();
			Input.NextFrame();
			List<MonoBehaviour> behaviours = ActiveBehaviours();
			foreach(MonoBehaviour behaviour in behaviours)
			{
				if(!behaviour.started && behaviour.awoken && behaviour.isActiveAndEnabled)
				{
					behaviour.started = true;
					Messages.Call(behaviour, "Start", null, false);
				}
			}
			SendToActive(behaviours, "FixedUpdate");
			SendToActive(behaviours, "Update");
			StepCoroutines(false);
			RunInvokes();
			SendToActive(ActiveBehaviours(), "LateUpdate");
			StepCoroutines(true);
			RunDestroys();
			LoadPendingLevel();
			Application.CheckQuit();
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach(Coroutine coroutine in coroutines.ToArray())
			{
				if(coroutine.done || coroutine.owner.isDestroyed)
				{
					coroutine.done = true;
					continue;
				}
				if(!endOfFrame && coroutine.lastStepFrame == Time.frameCount)
					continue;
				if(coroutine.IsReady(endOfFrame))
				{
					coroutine.lastStepFrame = Time.frameCount;
					coroutine.Step();
					ResumeWaiters(coroutine);
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		// A coroutine waiting on one that has just finished goes on in the same frame
		static void ResumeWaiters(Coroutine finished)
		{
			if(!finished.done)
				return;
			foreach(Coroutine waiter in coroutines.ToArray())
			{
				if(!waiter.done && ReferenceEquals(waiter.waitingOn, finished))
				{
					waiter.lastStepFrame = Time.frameCount;
					waiter.Step();
					ResumeWaiters(waiter);
				}
			}
		}

		static void RunInvokes()
		{
			foreach(InvokeEntry entry in invokes.ToArray())
			{
				if(entry.time > Time.time || !invokes.Contains(entry))
					continue;
				if(entry.owner.isDestroyed)
				{
					invokes.Remove(entry);
					continue;
				}
				invokes.Remove(entry);
				if(Messages.Call(entry.owner, entry.methodName, null, false) == Messages.NotFound)
					Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.methodName + " couldn't be called.");
			}
		}

		static void RunDestroys()
		{
			foreach(PendingDestroy pending in pendingDestroys.ToArray())
			{
				if(pending.time <= Time.time)
				{
					pendingDestroys.Remove(pending);
					if(!pending.target.isDestroyed)
						DestroyNow(pending.target);
				}
			}
		}

		internal static void LoadPendingLevel()
		{
			if(pendingLevel == null)
				return;
			AsyncOperation operation = pendingLevelOperation;
			if(operation != null && (!operation.allowSceneActivation || operation.framesLeft-- > 0))
			{
				operation.progress = operation.allowSceneActivation ? 0.5f : 0.9f;
				return;
			}
			string level = pendingLevel;
			bool additive = pendingLevelAdditive;
			pendingLevel = null;
			pendingLevelOperation = null;
			if(!additive)
			{
				foreach(GameObject go in scene.ToArray())
				{
					if(!go.isDestroyed && (object)go.transform.parentTransform == null && !go.keepOnLoad)
						DestroyGameObject(go, true);
				}
			}
			Application.SetLoadedLevel(level);
			Action build;
			if(EngineHost.scenes.TryGetValue(level, out build))
				build();
			if(operation != null)
			{
				operation.progress = 1f;
				operation.isDone = true;
			}
			int index = Application.loadedLevel;
			foreach(MonoBehaviour behaviour in ActiveBehaviours())
				Messages.Call(behaviour, "OnLevelWasLoaded", index, false);
		}

		internal static void SendToAll(string message, object value)
		{
			foreach(MonoBehaviour behaviour in ActiveBehaviours())
				Messages.Call(behaviour, message, value, false);
		}

		internal static void Reset()
		{
			foreach(GameObject go in scene.ToArray())
			{
				if(!go.isDestroyed && (object)go.transform.parentTransform == null)
					DestroyGameObject(go, true);
			}
			scene.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroys.Clear();
			pendingLevel = null;
			pendingLevelOperation = null;
		}
	}
}
