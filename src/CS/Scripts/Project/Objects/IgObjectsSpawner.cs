/*
 * A level component that turns a skill's drop object into world content at its own cell or zone
 * cells. It either places drop objects for a named team or, when an owner is given, uses the skill
 * on each cell. In play mode it can fire once from Start. A serialized flag keeps a loaded save
 * from spawning again, and the component can delete its own GameObject afterward.
 */
using System;
using UnityEngine.Rendering;
using UnityEngine;


/// <summary>
/// Runs in the editor too, which is why Start returns early unless the application is playing.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("IG/Objects Spawner"), RequireComponent(typeof(StoreInformation)), SaveGameSerialize]
public class IgObjectsSpawner : MonoBehaviour
{
	public string skill;

	public bool singleObject;
	public string team;

	public bool worldTypeAll;

	public bool destroyAfterSpawn = true;
	public bool autoSpawn = true;

	[Serialize]
	bool spawned;

	/// <summary>
	/// When set, this replaces the component's own transform as the position and rotation source.
	/// </summary>
	public GameObject locator;

	void Start()
	{
		if (!Application.isPlaying) return;
		// Skipped while loading a save, because the serialized spawned flag decides what was
		// already placed.
		if (LevelSerializer.IsDeserializing) return;
		if (spawned || !autoSpawn) return;
		SpawnObject();
		spawned = true;
	}

	/// <summary>
	/// Returns every cell of an attached zone, or else the single cell under the locator or
	/// transform.
	/// </summary>
	public IgCoord[] Coords()
	{
		Transform t = locator != null ? locator.transform : this.transform;
		IgZone zone = this.gameObject.GetComponentIfExist<IgZone>();
		if (zone == null) return new IgCoord[] { IgGrid.i.RemapToCoord(t.position) };
		return zone.cells;
	}

	public IgSkill SpawnObject(IgUnit owner = null)
	{
		// Only auto-spawning instances are limited to one spawn; with autoSpawn off, repeat calls
		// are allowed.
		if (autoSpawn && spawned) return null;

		IgDatabase.Skill s = IgDatabase.i.FindSkill(skill);
		// Skills without a drop object produce nothing.
		if (s == null || s.drop_object == null) return null;
		
		var skillObject = IgSkill.CreateSkill(s, IgSkill.Type.World, null, owner, worldTypeAll);
		if(skillObject == null) return null;
		skillObject.CalculateParametersFull();

		IgTeam team = IgGame.i.GetTeamByName(this.team);

		Transform t = locator != null ? locator.transform : this.transform;
		IgZone zone = this.gameObject.GetComponentIfExist<IgZone>();

		if (zone == null)
		{
			IgCoord coord = IgGrid.i.RemapToCoord(t.position);

			// With no owner, the object is dropped for the team; with an owner, the skill is used
			// on the cell instead.
			if (owner == null)
				IgCombat.i.AddDropObject(skillObject, team, coord);
			else
				IgCombat.i.UseSkill(skillObject, coord);
		}
		else
		{
			if (!singleObject)
			{
				foreach (var coord in zone.cells)
				{
					if (owner == null)
						IgCombat.i.AddDropObject(skillObject, team, coord);
					else
						IgCombat.i.UseSkill(skillObject, coord);
				}
			}
			else
			{
				// One object covers all zone cells, placed at the source position with its Y
				// rotation; the owner plays no part on this path.
				IgCombat.i.AddDropObject(skillObject, team, zone.cells, t.position, t.eulerAngles.y);
			}
		}

		if (destroyAfterSpawn)
		{
			// Detached first so that destroying it leaves the former parent untouched.
			this.transform.SetParent(null);
			Util.DestroyImmediateSafe(this.gameObject);
		}

		return skillObject;
	}
}
