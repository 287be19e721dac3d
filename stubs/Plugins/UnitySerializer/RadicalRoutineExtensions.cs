// Stand-in for RadicalRoutineExtensions (whydoidoit's Unity Serializer): StartExtendedCoroutine, which runs a RadicalRoutine on a behaviour and tracks the behaviour.
using System.Collections;
using UnityEngine;

public static class RadicalRoutineExtensions
{
	public static RadicalRoutine StartExtendedCoroutine(this MonoBehaviour behaviour, IEnumerator coroutine)
	{
		RadicalRoutine routine = RadicalRoutine.Create(coroutine);
		routine.trackedObject = behaviour;
		routine.Run(behaviour);
		return routine;
	}

	// The coroutine method is found by name on the behaviour, public or not
	public static RadicalRoutine StartExtendedCoroutine(this MonoBehaviour behaviour, string method, params object[] args)
	{
		RadicalRoutine routine = RadicalRoutine.Create(behaviour, method, args);
		routine.Run(behaviour);
		return routine;
	}
}
