using UnityEngine;

// Ссылка на префаб: при появлении в сцене создает его экземпляр
// и сообщает о нем компонентам своего объекта (OnInstantiate)
[AddComponentMenu("IG/Prefab Reference")]
public class IgPrefabRef : MonoBehaviour
{
	public GameObject prefab;

	void Awake()
	{
		GameObject instance = CreateInstance();

		if(NeedDestroyPrefab())
			IgUtils.DestroyInstatiationSource(prefab);

		if(instance != null)
			gameObject.SendMessage("OnInstantiate", instance, SendMessageOptions.DontRequireReceiver);
	}

	protected virtual GameObject CreateInstance()
	{
		return Util.InstantiateGameObject(prefab, transform.position, transform.rotation, true, true);
	}

	public virtual bool NeedDestroyPrefab()
	{
		return false;
	}
}
