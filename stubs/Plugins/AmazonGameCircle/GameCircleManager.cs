// Stand-in for Amazon GameCircle's GameCircleManager (outside service): the object that would receive the service's native callbacks; plain, it receives none.
using UnityEngine;

public class GameCircleManager : MonoBehaviour
{
	static GameCircleManager instance;

	// Creates the manager object once and keeps it across level loads.
	public static void Instantiate()
	{
		if (instance != null)
		{
			return;
		}
		GameObject go = new GameObject("GameCircleManager");
		instance = go.AddComponent<GameCircleManager>();
		DontDestroyOnLoad(go);
	}
}
