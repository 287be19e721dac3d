// Stand-in for RadicalRoutineHelper (whydoidoit's Unity Serializer): the behaviour RadicalRoutines run on; Current is the live one, made on demand when the scene has none.
using UnityEngine;

public class RadicalRoutineHelper : MonoBehaviour
{
	static RadicalRoutineHelper current;

	public static RadicalRoutineHelper Current
	{
		get
		{
			if(current == null)
				new GameObject("Radical Routine Helper").AddComponent<RadicalRoutineHelper>();
			return current;
		}
	}

	void Awake()
	{
		current = this;
		// the routines it runs go on across level loads
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if(current == this)
			current = null;
	}

	// Pauses (or resumes) every running routine that tracks the object
	public void PauseObjectCoroutines(object trackedObject, bool pause)
	{
		foreach(RadicalRoutine routine in RadicalRoutine.TrackingObject(trackedObject))
			routine.paused = pause;
	}
}
