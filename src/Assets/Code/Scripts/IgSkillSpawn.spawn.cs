using UnityEngine;
using System.Collections;

public partial class IgSkillSpawn
{
	// The unit on the switch spends its turn: the spawner drops its skill objects and the activator
	// casts its skill on the zone, then the switch waits out its duration before it shows again.
	IEnumerator SpawnObjects(IgUnit owner)
	{
		visibleState = false;

		if(sound != null)
			sound.Play();

		if(spawner != null)
			spawner.SpawnObject(owner);

		if(activator != null)
		{
			IEnumerator use = activator.UseSkill(owner);
			while(use.MoveNext())
				yield return use.Current;
		}

		yield return new WaitForSeconds(duration);

		UpdateButton();
	}
}
