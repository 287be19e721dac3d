/*
 * A scripted tank that kills every living unit in its zone while its move animation plays. It
 * tallies victims by side and records AI squads and victim cells. Move picks and starts the
 * animation and resets those tallies. Update watches whether the animation is playing and switches
 * the grid fences that touch the zone: disabled while moving, enabled while still. After a load,
 * OnDeserialized puts the forward move at its end state.
 */
using System;
using UnityEngine.Rendering;
using UnityEngine;

[RequireComponent(typeof(Animation), typeof(BoxCollider), typeof(StoreInformation))]
[SaveGameSerialize]
public class IgRocketTank : MonoBehaviour
{
	/// <summary>
	/// Taken from a child in Start if not assigned.
	/// </summary>
	[DoNotSerialize]
	public IgZone zone;
	/// <summary>
	/// True while the animation was playing on an earlier frame. Fences are switched only when this
	/// changes.
	/// </summary>
	[DoNotSerialize]
	bool moving;

	/// <summary>
	/// True when the last move was forward; it drives the restore after loading.
	/// </summary>
	[Serialize]
	bool moved;
	/// <summary>
	/// These tallies cover only the latest move, because Move clears them.
	/// </summary>
	[HideInInspector, Serialize]
	public int victimsPlayer;
	[HideInInspector, Serialize]
	public int victimsAI;
	[HideInInspector, Serialize]
	public string[] squads = new string[0];

	[HideInInspector, Serialize]
	public IgCoord[] coords = new IgCoord[0];

	[DoNotSerialize]
	public bool Moved { get { return moved; } }

	/// <summary>
	/// Plays the first animation state whose name contains "forward" or "backward", ignoring case.
	/// If no state matches, nothing plays and the wait uses the bare word as the name.
	/// </summary>
	public WaitForAnimation Move(bool forward)
	{
		string name = forward ? "forward" : "backward";

		moved = forward;

		foreach (AnimationState s in animation)
		{
			if (s.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) != -1)
			{
				animation.Play(s.name);
				name = s.name;
				break;
			}
		}

		victimsPlayer = 0;
		victimsAI = 0;
		squads = new string[0];
		coords = new IgCoord[0];
		return new WaitForAnimation(gameObject, name);
	}

	

	void Start()
	{
		if (zone == null)
			zone = GetComponentInChildren<IgZone>();

		UpdateFences(false);
	}

	/// <summary>
	/// After a load, a forward-moved tank jumps to the last frame of its forward clip and counts as
	/// moving. The next still frame then switches the fences back.
	/// </summary>
	void OnDeserialized()
	{
		if (moved)
		{
			UpdateFences(true);

			foreach (AnimationState s in animation)
			{
				if (s.name.IndexOf("forward", StringComparison.OrdinalIgnoreCase) != -1)
				{
					IgUtils.SetEndOfAnimation(gameObject, s.name);
					break;
				}
			}

			moving = true;
		}
	}

	void Update()
	{
		if (animation.isPlaying)
		{
			// Fences are disabled only on the first playing frame of a move.
			if (!moving)
			{
				UpdateFences(true);
			}

			foreach (var u in IgUnit.units)
			{
				if (u.alive && zone.Check(u.coord))
				{
					IgUtils.PlayGeometricEffect(u, "Prefabs/FX/Hit/CHA_Blood_Splash_03_FX", "Hit_RocketTank", u.position + new Vector3(0f, 1f, 0f), Vector3.zero, 2f);
					u.Kill(IgUnit.DieReason.Tank);
					u.resources.PlayDieSound();
					u.CreateBloodSpot();
					u.BuryDeadBody();

					// Squads are recorded by the unit's original team, and each squad name only
					// once.
					if (u.originalTeam.isAITeam && !string.IsNullOrEmpty(u.squad))
					{
						IgUtils.ArrayAppendUnique(ref squads, u.squad);
					}

					IgUtils.ArrayAppend(ref coords, u.coord);

					// The side count uses the current team, which can differ from the original
					// team checked above.
					if (u.team.isPlayerTeam)
						victimsPlayer++;
					else
						victimsAI++;
				}

				// Bodies of units that were already dead in the zone are buried as well.
				if (!u.alive && !u.isBuried && zone.Check(u.coord))
				{
					u.BuryDeadBody();
				}
			}

			IgCombat.i.AffectObjects(null, zone.cells, 0);

			moving = true;
		}
		else
		{
			if (moving)
			{
				UpdateFences(false);
			}

			moving = false;
		}
	}

	bool CheckCollision(IgUnit unit)
	{
		CapsuleCollider c1 = (CapsuleCollider)unit.body.collider;
		Vector2 o = unit.body.transform.TransformPoint(c1.center).To2D();

		BoxCollider c2 = (BoxCollider)collider;
		float sx = c2.size.x / 2;
		float sz = c2.size.z / 2;
		Vector2[] verts = new Vector2[] {
			transform.TransformPoint(new Vector3(c2.center.x - sx, c2.center.y, c2.center.z - sz)).To2D(),
			transform.TransformPoint(new Vector3(c2.center.x + sx, c2.center.y, c2.center.z - sz)).To2D(),
			transform.TransformPoint(new Vector3(c2.center.x + sx, c2.center.y, c2.center.z + sz)).To2D(),
			transform.TransformPoint(new Vector3(c2.center.x - sx, c2.center.y, c2.center.z + sz)).To2D(),
		};

		Rect r = Rect.MinMaxRect(verts[0].x, verts[0].y, verts[2].x, verts[2].y);
		if (r.Contains(o)) return true;

		if (IgMath.DistanceToSegment(verts[0], verts[1], o) <= c1.radius) return true;
		if (IgMath.DistanceToSegment(verts[1], verts[2], o) <= c1.radius) return true;
		if (IgMath.DistanceToSegment(verts[2], verts[3], o) <= c1.radius) return true;
		if (IgMath.DistanceToSegment(verts[3], verts[0], o) <= c1.radius) return true;

		return false;
	}

	/// <summary>
	/// Opening disables the zone's fences, and closing enables them. The game is then notified so
	/// it can react to the change.
	/// </summary>
	void UpdateFences(bool open)
	{
		var grid = IgGrid.instance;

		foreach (int index in FindFences())
		{
			grid.EnableFence(index, !open);
		}

		IgGame.i.OnUpdateFences();
	}

	/// <summary>
	/// Collects each fence with at least one of its two cells inside the zone. The result is empty
	/// when there is no zone.
	/// </summary>
	int[] FindFences()
	{
		int[] result = new int[0];

		if (zone != null)
		{
			var grid = IgGrid.instance;

			for (int i = 0; i < grid.fenceCount; i++)
			{
				IgCoord c1 = new IgCoord (grid.GetFence(i).cellCoord1);
				IgCoord c2 = new IgCoord (grid.GetFence(i).cellCoord2);

				if (zone.Check(c1) || zone.Check(c2))
				{
					IgUtils.ArrayAppendUnique(ref result, i);
				}
			}
		}

		return result;
	}

}
