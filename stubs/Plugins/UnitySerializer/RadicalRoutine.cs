// Stand-in for RadicalRoutine (whydoidoit's Unity Serializer, with the game's additions): a coroutine that can be paused and cancelled, run through the engine's StartCoroutine on the RadicalRoutineHelper or on a given behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The routine steps its IEnumerator (and the IEnumerators it yields, nested) itself; it waits on a yielded
// CoroutineReturn until it is finished and on a yielded RadicalRoutine until that one is done, and passes every
// other yield (null, WaitForSeconds, WaitForEndOfFrame, Coroutine, WWW, ...) on to the engine.
public class RadicalRoutine
{
	static readonly List<RadicalRoutine> running = new List<RadicalRoutine>();

	readonly IEnumerator routine;
	MonoBehaviour runner;
	Coroutine coroutine;
	bool started;
	bool done;
	bool cancelled;

	// While set the routine takes no further step
	public bool paused;

	// Left out of a saved level (the game sets it on its interface routines)
	public bool dontSerialize;

	// The object the routine belongs to: RadicalRoutineHelper.PauseObjectCoroutines pauses its routines, and the routine ends when it is destroyed
	public object trackedObject;

	RadicalRoutine(IEnumerator routine)
	{
		this.routine = routine;
	}

	// Whether the routine has run to its end, been cancelled, or lost the behaviour it ran on
	public bool finished
	{
		get
		{
			if(!done && started && runner == null)
				Finish();
			return done;
		}
	}

	public static RadicalRoutine Create(IEnumerator extendedCoroutine)
	{
		return new RadicalRoutine(extendedCoroutine);
	}

	// A routine made by calling a coroutine method by name (public or not) on the target, which it then tracks
	public static RadicalRoutine Create(object target, string method, object[] args)
	{
		RadicalRoutine created = new RadicalRoutine(CallMethod(target, method, args ?? new object[0]));
		created.trackedObject = target;
		return created;
	}

	// Creates a routine, left out of saved levels, and runs it; the answer can be yielded to wait for it
	public static Coroutine CreateAndRunSimple(IEnumerator extendedCoroutine)
	{
		RadicalRoutine created = Create(extendedCoroutine);
		created.dontSerialize = true;
		return created.Run();
	}

	// Starts the routine on the RadicalRoutineHelper
	public Coroutine Run()
	{
		return Run(RadicalRoutineHelper.Current);
	}

	internal Coroutine Run(MonoBehaviour behaviour)
	{
		if(started)
			throw new InvalidOperationException("The RadicalRoutine is already running");
		started = true;
		runner = behaviour;
		Prune();
		running.Add(this);
		coroutine = behaviour.StartCoroutine(Execute());
		if(coroutine == null)
			Finish();
		return coroutine;
	}

	// Stops the routine where it stands (its IEnumerators are not disposed, as with StopCoroutine)
	public void Cancel()
	{
		cancelled = true;
		if(done)
			return;
		if(coroutine != null && runner != null)
			runner.StopCoroutine(coroutine);
		Finish();
	}

	// The running routines that track the object
	internal static List<RadicalRoutine> TrackingObject(object tracked)
	{
		Prune();
		List<RadicalRoutine> found = new List<RadicalRoutine>();
		foreach(RadicalRoutine r in running)
		{
			if(r.trackedObject != null && ReferenceEquals(r.trackedObject, tracked))
				found.Add(r);
		}
		return found;
	}

	// Drops the routines whose behaviour was destroyed (the engine stopped them without a word)
	static void Prune()
	{
		foreach(RadicalRoutine r in running.ToArray())
		{
			if(r.runner == null)
				r.Finish();
		}
	}

	IEnumerator Execute()
	{
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		if(routine != null)
			stack.Push(routine);
		while(stack.Count > 0 && !Stopped())
		{
			if(paused)
			{
				yield return null;
				continue;
			}
			IEnumerator top = stack.Peek();
			bool moved;
			try
			{
				moved = top.MoveNext();
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				break;
			}
			if(!moved)
			{
				stack.Pop();
				continue;
			}
			object current = top.Current;
			CoroutineReturn wait = current as CoroutineReturn;
			if(wait != null)
			{
				if(!wait.cancel)
				{
					do
					{
						yield return null;
					}
					while(!Stopped() && !wait.cancel && (paused || !IsFinished(wait)));
				}
				if(wait.cancel)
					cancelled = true;
				continue;
			}
			RadicalRoutine other = current as RadicalRoutine;
			if(other != null)
			{
				do
				{
					yield return null;
				}
				while(!Stopped() && (paused || !other.finished));
				continue;
			}
			if(current is IEnumerator && !(current is CustomYieldInstruction))
			{
				stack.Push((IEnumerator)current);
				continue;
			}
			yield return current;
		}
		Finish();
	}

	// Cancelled, or its tracked scene object destroyed
	bool Stopped()
	{
		if(cancelled)
			return true;
		UnityEngine.Object tracked = trackedObject as UnityEngine.Object;
		return (object)tracked != null && tracked == null;
	}

	static bool IsFinished(CoroutineReturn wait)
	{
		try
		{
			return wait.finished;
		}
		catch(Exception e)
		{
			Debug.LogException(e);
			return true;
		}
	}

	void Finish()
	{
		done = true;
		running.Remove(this);
	}

	static IEnumerator CallMethod(object target, string method, object[] args)
	{
		if(target == null)
			throw new ArgumentNullException("target");
		for(Type type = target.GetType(); type != null; type = type.BaseType)
		{
			foreach(MethodInfo candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if(candidate.Name == method && candidate.GetParameters().Length == args.Length && typeof(IEnumerator).IsAssignableFrom(candidate.ReturnType))
					return (IEnumerator)candidate.Invoke(candidate.IsStatic ? null : target, args);
			}
		}
		throw new MissingMethodException(target.GetType().FullName, method);
	}
}
