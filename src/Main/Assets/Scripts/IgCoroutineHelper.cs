/*
 * Yields once per step until the given seconds of real time have passed, regardless of time scale.
 */
using System.Collections;
using UnityEngine;

public class IgCoroutineHelper
{
	public static IEnumerator Wait(float period)
	{
		float finish = Time.realtimeSinceStartup + period;
		while(Time.realtimeSinceStartup < finish) { yield return null; }
	}
}
