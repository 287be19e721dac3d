/*
 * Three singleton patterns for Unity components. IgSingletonBase keeps a static registry from type
 * handle to live instance. IgSingletonMonoBehaviour<T> fills that registry from Awake or from a
 * scene search in i, and Create and IgSingletonPrefabRef consult it so a prefab is not
 * instantiated twice. IgSingletonMonoBehaviourAuto<T> does not use the registry: its i finds an
 * object in the scene, else instantiates the prefab named by CreateFromResource through
 * IgResources, else adds the component to a new GameObject. Derived Awake and OnDestroy overrides
 * must call these base versions for the caching to hold.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;

// Сцепленные синглтоны
public abstract class IgSingletonBase : MonoBehaviour
{
	[DoNotSerialize]
	static readonly Dictionary<RuntimeTypeHandle, IgSingletonBase> instances = new Dictionary<RuntimeTypeHandle, IgSingletonBase>();

	protected IgSingletonBase()
	{
	}
	
	protected static void AppendSingleton(RuntimeTypeHandle handle, IgSingletonBase obj)
	{
		if(obj == null)
			return;

		IgSingletonBase existObj;

		// Unity objects compare equal to null after destruction, so an entry whose object was
		// destroyed is replaced. A live entry wins, and the new obj is ignored.
		if(instances.TryGetValue(handle, out existObj))
		{
			// Если объект исчез - дерегестрируем
			if(existObj == null)
				instances.Remove(handle);

			else
			{
				return;
			}
		}
		
		// Регестрируем обджект
		instances.Add(handle, obj);
	}

	protected static void RemoveSingleton(RuntimeTypeHandle handle)
	{
		if(!instances.ContainsKey(handle))
			return;

		instances.Remove(handle);
	}

	public static IgSingletonBase FindSingleton(RuntimeTypeHandle handle)
	{
		IgSingletonBase obj = null;
		return !instances.TryGetValue(handle, out obj) ? null : obj;
	}
}

public class IgSingletonMonoBehaviour<T> : IgSingletonBase, IIgSingletonMonoBehaviour where T : class
{
	static T _instance;
	
	public bool destroyExcessInstances = false;	// Destroy new singletons if it exists
	
	public IgSingletonMonoBehaviour()
	{
	}
	
	public static bool isInstantiated
	{
		get { return !ReferenceEquals(_instance, null) && _instance is IIgSingletonMonoBehaviour; }
	}	

	public static T i
	{
		get 
		{
			// Если есть кешированный вариант - отдаем его. Если нет - ищем
			if((_instance as IgSingletonMonoBehaviour<T>) == null)
			{
				_instance = FindInstance();
				AppendSingleton(typeof(T).TypeHandle, _instance as IgSingletonMonoBehaviour<T>);
			}
		 
			return _instance; 
		}
	}

	public static T instance
	{
		get { return i; }
	}
	
	/// <summary>
	/// Returns false for a duplicate, which stays alive unless destroyExcessInstances is set;
	/// callers should stop their own Awake on false.
	/// </summary>
	public virtual bool Awake()
	{
		// Если есть кешированный вариант - отдаем его. Если нет - ищем
		if((_instance as IgSingletonMonoBehaviour<T>) != null)
		{
			// Кэшированный вариант - не этот объект, удаляем его
			if((_instance as IgSingletonMonoBehaviour<T>) != this)
			{
				if(destroyExcessInstances)
					Util.DestroyImmediateSafe(gameObject);
				return false;
			}
		}
		else
		{
			_instance = this as T;
		
			AppendSingleton(typeof(T).TypeHandle, _instance as IgSingletonMonoBehaviour<T>);
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns null when there is no object of type T and also when there is more than one, so an
	/// ambiguous scene is never resolved by picking one.
	/// </summary>
	static T FindInstance()
	{
		UnityEngine.Object[] instances = UnityEngine.Object.FindObjectsOfType(typeof(T));
		if(instances.Length > 1)
		{
			return null;
		}
		else if(instances.Length == 0)
		{
			return null;
		}
		else
		{
			return instances[0] as T;
		}
	}
	
	public virtual void OnDestroy()
	{
		// Only the cached instance clears the registry entry and the cache; a destroyed duplicate
		// leaves them untouched.
		if((_instance as IgSingletonMonoBehaviour<T>) == this)
		{
			RemoveSingleton(typeof(T).TypeHandle);
			_instance = null;
		}
	}
	
	// Указать необходимо только, если ссылочный тип в prefab из ассетбандла и может быть выгружен 
	// Иначе будет MissingReferenceException
	public static void Create(GameObject prefab)
	{
		// Does nothing when a live T is already registered. The new object is not cached here; it
		// becomes known when its own Awake or a later i access registers it.
		if(prefab == null) return;
		
		// Поиск существующего, создание нового
		Type singletonType = typeof(T);
		
		IgSingletonBase exists = FindSingleton(singletonType.TypeHandle);
		if(exists != null) return;
		
		GameObject inst = Util.InstantiateGameObject(prefab, Vector3.zero, Quaternion.identity, true, true);
		inst.name = prefab.name;
		
		IgUtils.DestroyInstatiationSource(prefab);
	}
}

// Одиночка. Создает объект при первом обращении. 
// Если префаба нет, создает дефолтный объект

[AttributeUsage(AttributeTargets.Class)]
public class CreateFromResource : Attribute
{
	public string path;
	
	public CreateFromResource(string path)
	{
		this.path = path;
	}
}

public class IgSingletonMonoBehaviourAuto<T> : MonoBehaviour, IIgSingletonMonoBehaviourAuto where T : MonoBehaviour
{
	static T _instance = null;
	static bool _destroyed = false;
	
	public static bool isInstantiated
	{
		get { return _instance != null && _instance is IIgSingletonMonoBehaviourAuto; }
	}	

	public static T i
	{
		get 
		{ 
			Instantiate();
			return _instance; 
		}
	}
	
	// Принудительное создание экзепляра синглтона
	public static void Instantiate()
	{
		// After the cached instance is destroyed during play, _destroyed stops any re-creation, so
		// i returns null. In the editor outside play mode, creation is always allowed.
		if(_instance == null && canInstantiate)
		{
			_instance = FindObjectOfType(typeof(T)) as T;
			_destroyed = false;
				
			if(_instance == null && !CreateFromResources())
				CreateDefault();
		}
	}

	protected static bool canInstantiate
	{
		get { return !_destroyed || !Application.isPlaying; }
	}
	
	// Создание синглтона из префаба
	static bool CreateFromResources()
	{
		CreateFromResource attrib = 
			TypeHelper.GetCustomAttribute(typeof(T), typeof(CreateFromResource)) as CreateFromResource;
		if(attrib == null) return false;
		
		// Load asserts that bundles are ready, so a singleton with CreateFromResource first
		// reached before InitializeBundles has finished trips that assert.
		GameObject obj = IgSingletonClassic<IgResources>.i.Instantiate(attrib.path);
		if(obj == null) return false;
		
		_instance = obj.GetComponent<T>();
		if(_instance == null) return false;

		obj.name = typeof(T).Name;

		(_instance as IgSingletonMonoBehaviourAuto<T>).OnInstantiation();
		
		return true;
	}

	static void CreateDefault()
	{
		GameObject obj = new GameObject();
		obj.name = typeof(T).Name;
		_instance = obj.AddComponent(typeof(T)) as T;
		
		(_instance as IgSingletonMonoBehaviourAuto<T>).OnInstantiation();
	}
	
	public static T instance
	{
		get { return i; }
	}
	
	public virtual bool Awake()
	{
		IgSingletonMonoBehaviourAuto<T> iMb = _instance as IgSingletonMonoBehaviourAuto<T>;
		// A second component destroys its own GameObject immediately, whatever
		// destroyExcessInstances says, and returns false.
		if(iMb != null && iMb != this)
		{
			Util.DestroyImmediateSafe(gameObject);
			return false;
		}
		
		// Takes T from this GameObject and throws if that component is not this singleton type.
		_instance = gameObject.GetComponent(typeof(T)) as T;
		if(_instance as IgSingletonMonoBehaviourAuto<T> == null) throw new Exception("WTF?!");
		
		return true;
	}

	public virtual void OnDestroy()
	{
		IgSingletonMonoBehaviourAuto<T> iMb = _instance as IgSingletonMonoBehaviourAuto<T>;
		if(iMb == this)
		{
			_instance = null;
			// Marks destruction so canInstantiate blocks re-creation while playing.
			_destroyed = true;
		}
	}
	
	protected virtual void OnInstantiation()
	{
	}
}

[AddComponentMenu("IG/Singleton Prefab Reference")]
public class IgSingletonPrefabRef : IgPrefabRef
{
	public string singleton;

	protected override GameObject CreateInstance()
	{
		// Resolves the singleton type by name. Only IgSingletonBase types are accepted; the
		// GameObject of an already registered instance is reused, and otherwise the prefab is
		// instantiated at this transform.
		Type singletonType = Type.GetType(singleton);
		if(!TypeHelper.IsAssignableFrom(typeof(IgSingletonBase), singletonType)) 
			return null;

		IgSingletonBase exists = IgSingletonBase.FindSingleton(singletonType.TypeHandle);
		return exists != null ? exists.gameObject : Util.InstantiateGameObject(prefab, transform.position, transform.rotation, true, true);
	}
		
	public override bool NeedDestroyPrefab()
	{
		return true;
	}
}
