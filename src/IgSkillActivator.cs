/*
 * Builds a World skill from skillId and uses it on every cell of the zone. It then plays an
 * optional animation and waits until the combat task queue is empty and the owner, if any, is no
 * longer busy. It ends at once if the id, zone, skill data or created skill is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgSkillActivator : MonoBehaviour
{
	[SerializeField]
	private Animation animationFX;

	[SerializeField]
	private IgZone skillZone;
	public IgZone SkillZone { get { return skillZone; } }

	[SerializeField]
	private string skillId = string.Empty;

	/// <summary>
	/// Passed to CreateSkill with the owner.
	/// </summary>
	[SerializeField]
	private bool worldTypeAll = true;

	public IEnumerator UseSkill(IgUnit owner)
	{
		if (string.IsNullOrEmpty(skillId)) yield break;
		if (skillZone == null) yield break;

		var sd = IgDatabase.i.FindSkill(skillId);
		if (sd == null) yield break;

		var s = IgSkill.CreateSkill(sd, IgSkill.Type.World, null, owner, worldTypeAll);
		if (s == null) yield break;
		s.CalculateParametersFull();
	
		IgCombat.i.UseSkill(s, skillZone.cells);

		if (animationFX != null)
		{
			// Stopping first makes the animation restart from the beginning even when it is
			// already playing.
			animationFX.Stop();
			animationFX.Play();

			while (animationFX.isPlaying)
			{
				yield return null;
			}
		}

		// With no owner, only the combat queue is waited for.
		while(!IgCombat.i.taskQueue.IsEmpty || (owner != null && owner.IsBusy()))
		{
			yield return null;
		}
	}
}
