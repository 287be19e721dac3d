/*
 * Scores in-game challenges: each nested class reacts to the game events it has an OnGameEvent
 * overload for, and returns an integer progress delta or the base class's Reset or Fail value.
 * Shared static helpers decide whether a unit counts as the player's or the enemy's, and collect
 * the allied player team. Challenges that must remember earlier events keep that memory in
 * [Serialize] fields, such as per-unit counters or unit lists. Team-based challenges fill their
 * list on MissionStart and shrink it on later Move events, so they depend on MissionStart arriving
 * first.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public static class IgChallenges
{
	/// <summary>
	/// A unit counts as the player's when its current team is the player team and it is not of the
	/// Console class; a null unit gives false.
	/// </summary>
	static bool IsPlayerUnit(IgUnit unit) { return unit != null && unit.team.isPlayerTeam && unit.parms.clas != IgUnit.Class.Console; }
	/// <summary>
	/// Enemy means the unit's current team is an AI team, with no class exclusion.
	/// </summary>
	static bool IsEnemyUnit(IgUnit unit) { return unit != null && unit.team.isAITeam; }
	/// <summary>
	/// A mission counts as a boss mission when any unit in IgUnit.units has isBoss set.
	/// </summary>
	static bool IsBossMission() { return Array.Exists(IgUnit.units, x => x.isBoss); }
	/// <summary>
	/// True only when exactly one unit passes the GetPlayerTeam filter.
	/// </summary>
	static bool IsLoneHero()
	{
		var team = GetPlayerTeam();
		return team != null && team.Length == 1;
	}
	
	// helpers

	static IgUnit[] GetPlayerTeam()
	{
		// Returns null rather than an empty array when no unit qualifies, so every caller checks
		// both null and Length.
		var team = (IgUnit[]) null;
		var units = IgUnit.units;
		if (units == null || units.Length == 0)
			return team;
		for (int i = 0; i < units.Length; ++i)
		{
			var unit = units[i];
			// This filter differs from IsPlayerUnit: it also requires IgDatabase.IsUnitAlly, does
			// not test the Console class, and keeps dead units.
			if (unit != null && unit.team != null && unit.team.isPlayerTeam && IgDatabase.IsUnitAlly(unit.statId))
				IgUtils.ArrayAppend(ref team, unit);
		}
		return team;
	}

	// challenge codes

	public class USE_ITEM : IgChallengeCode
	{
		/// <summary>
		/// One point per item used by a player unit.
		/// </summary>
		public int OnGameEvent(IgGameEvent.ItemUse evnt)
		{
			return IsPlayerUnit(evnt.owner) ? 1 : 0;
		}
	}

	public class USE_SKILL_A : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			return evnt.skill.type == IgSkill.Type.SecondaryA && IsPlayerUnit(evnt.owner) ? 1 : 0;
		}
	}

	public class USE_SKILL_B : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			return evnt.skill.type == IgSkill.Type.SecondaryB && IsPlayerUnit(evnt.owner) ? 1 : 0;
		}
	}

	public class ARMOR_LOSS : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			// Adds the armor points the player unit lost in this hit; negative or zero amounts add
			// nothing.
			return IsPlayerUnit(evnt.target) && evnt.armor > 0 ? evnt.armor : 0;
		}
	}

	public class HP_LOSS : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			return IsPlayerUnit(evnt.target) && evnt.hp > 0 ? evnt.hp : 0;
		}
	}

	public class DEATH : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			return IsPlayerUnit(evnt.victim) ? 1 : 0;
		}
	}

	/// <summary>
	/// Score is the highest number of player units killed by any single enemy.
	/// </summary>
	public class DEATH_SERIE : IgChallengeCode
	{
		[SaveGameSerialize]
		struct Killer
		{
			public IgUnit unit;
			public int count;
		}
		
		/// <summary>
		/// One entry per enemy killer, appended on that killer's first kill.
		/// </summary>
		[Serialize] Killer[] killers = new Killer[0];

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			if (IsPlayerUnit(evnt.victim) && IsEnemyUnit(evnt.killer))
			{
				// The previous maximum is read before the count grows, so the return value is
				// exactly the rise of the maximum. Example: counts {A:2, B:1}; B kills again, B=2,
				// not above 2, so 0; then A kills, A=3, so 1.
				var max = 0;
				foreach (var killer in killers)
					IgMath.UpdateMax(ref max, killer.count);
				var idx = Array.FindIndex(killers, x => x.unit == evnt.killer);
				if (idx == -1)
					idx = IgUtils.ArrayAppend(ref killers, new Killer { unit = evnt.killer });
				++killers[idx].count;
				if (killers[idx].count > max)
					return killers[idx].count - max;
			}
			return 0;
		}
	}
	
	public class KILL : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			return IsEnemyUnit(evnt.victim) ? 1 : 0;
		}
	}

	/// <summary>
	/// Counts distinct enemies damaged since the last turn start; repeat hits on the same enemy add
	/// nothing.
	/// </summary>
	public class ONE_TURN_DAMAGE : IgChallengeCode
	{
		[Serialize] IgUnit[] targets = new IgUnit[0];
	
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			if (IsEnemyUnit(evnt.target) && Array.IndexOf(targets, evnt.target) == -1)
			{
				IgUtils.ArrayAppend(ref targets, evnt.target);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Any team's turn start clears the list, unlike ONE_TURN_KILL, which restarts only on the
		/// player's turn.
		/// </summary>
		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			targets = new IgUnit[0];
			return Reset;
		}
	}

	public class ONE_TURN_KILL : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			return IsEnemyUnit(evnt.victim) ? 1 : 0;
		}

		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			return evnt.team.isPlayerTeam ? Reset : 0;
		}
	}

	public class OBJECT_KILL : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			// A kill counts only when the killing skill is the onActivate skill of the dropped
			// object of that skill's parent.
			return (
				IsEnemyUnit(evnt.victim) &&
				evnt.skill != null && evnt.skill.parent != null &&
				evnt.skill.parent.dropObject != null && evnt.skill.parent.dropObject.onActivate == evnt.skill
			) ? 1 : 0;
		}
	}

	/// <summary>
	/// The numbered variants differ only in the order of enemy classes that must be killed.
	/// </summary>
	public class SEQUENCE_KILL_1 : SEQUENCE_KILL
	{
		static readonly IgUnit.Class[] _sequence =
		{
			IgUnit.Class.Scout,
			IgUnit.Class.Assault,
			IgUnit.Class.Sniper,
		};
		protected override IgUnit.Class[] sequence { get { return _sequence; } }
	}

	public class SEQUENCE_KILL_2 : SEQUENCE_KILL
	{
		static readonly IgUnit.Class[] _sequence =
		{
			IgUnit.Class.Scout,
			IgUnit.Class.Scout,
			IgUnit.Class.Assault,
			IgUnit.Class.Grenade,
		};
		protected override IgUnit.Class[] sequence { get { return _sequence; } }
	}

	public class SEQUENCE_KILL_3 : SEQUENCE_KILL
	{
		static readonly IgUnit.Class[] _sequence =
		{
			IgUnit.Class.Scout,
			IgUnit.Class.Scout,
			IgUnit.Class.Sniper,
			IgUnit.Class.Sniper,
			IgUnit.Class.Machinegun,
		};
		protected override IgUnit.Class[] sequence { get { return _sequence; } }
	}

	public class SEQUENCE_KILL_4 : SEQUENCE_KILL
	{
		static readonly IgUnit.Class[] _sequence =
		{
			IgUnit.Class.Scout,
			IgUnit.Class.Sniper,
			IgUnit.Class.Sniper,
			IgUnit.Class.Assault,
			IgUnit.Class.Assault,
			IgUnit.Class.Grenade,
		};
		protected override IgUnit.Class[] sequence { get { return _sequence; } }
	}

	public class SEQUENCE_KILL_5 : SEQUENCE_KILL
	{
		static readonly IgUnit.Class[] _sequence =
		{
			IgUnit.Class.Scout,
			IgUnit.Class.Scout,
			IgUnit.Class.Sniper,
			IgUnit.Class.Sniper,
			IgUnit.Class.Assault,
			IgUnit.Class.Grenade,
			IgUnit.Class.Machinegun,
		};
		protected override IgUnit.Class[] sequence { get { return _sequence; } }
	}

	/// <summary>
	/// Kills must follow the class order given by sequence, and idx is how many leading entries
	/// have been matched so far. The running total equals idx.
	/// </summary>
	public class SEQUENCE_KILL : IgChallengeCode
	{
		[Serialize] int idx;
		/// <summary>
		/// Each subclass supplies its class order through this override.
		/// </summary>
		protected virtual IgUnit.Class[] sequence { get { return null; } }

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			IgUtils.Assert(idx < sequence.Length);
			// Once idx reaches the sequence length, further kills are ignored.
			if (IsEnemyUnit(evnt.victim) && idx < sequence.Length)
			{
				var clas = evnt.victim.parms.clas;
				if (clas == sequence[idx])
				{
					++idx;
					return 1;
				}
				// On a mismatch, this looks for the longest shorter matched prefix that still
				// fits: a prefix of length k that equals the tail of the matched part and is
				// followed by the killed class. This works like the fallback in string matching.
				for (int i = 1; i <= idx; ++i)
				{
					var k = idx - i;
					int j;
					for (j = 0; j < k; ++j)
					{
						if (sequence[j] != sequence[j + i])
							break;
					}
					if (j == k && sequence[k] == clas)
					{
						// The negative return takes back exactly the lost progress. Example with
						// SEQUENCE_KILL_2 and idx=3 (Scout, Scout, Assault matched): a Scout kill
						// finds only k=0, so idx becomes 1 and the return is -2.
						var penalty = idx - k - 1;
						idx = k + 1;
						return -penalty;
					}
				}
				// No prefix fits, so matching starts over from the first class.
				idx = 0;
				return Reset;
			}
			return 0;
		}
	}

	public class RETURN_FIRE_KILL : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			return IsEnemyUnit(evnt.victim) && evnt.reason == IgUnit.DieReason.ReturnFire ? 1 : 0;
		}
	}

	/// <summary>
	/// The limits are Manhattan distances in cells between killer and victim.
	/// </summary>
	public class AROUND_KILL : DISTANCE_KILL { protected override int distance { get { return 3; } } }
	public class NEAR_KILL : DISTANCE_KILL { protected override int distance { get { return 2; } } }
	public class CLOSE_KILL : DISTANCE_KILL { protected override int distance { get { return 1; } } }

	public class DISTANCE_KILL : IgChallengeCode
	{
		/// <summary>
		/// The base limit of -1 means no kill can qualify, because a Manhattan distance is never
		/// negative.
		/// </summary>
		protected virtual int distance { get { return -1; } }

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			return (
				IsEnemyUnit(evnt.victim) &&
				IsPlayerUnit(evnt.killer) &&
				IgCoord.ManhattanDistance(evnt.killer.coord, evnt.victim.coord) <= distance
			) ? 1 : 0;
		}
	}

	public class AP_THRIFTY : IgChallengeUntilMissionComplete
	{
		/// <summary>
		/// Checked when the AI turn begins, after the player has acted. It fails if any living
		/// allied unit that started on the player team has less AP left than its primary skill
		/// costs.
		/// </summary>
		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			if (evnt.team.isAITeam)
			{
				foreach (var unit in IgUnit.units)
				{
					// Uses originalTeam, so a unit now on another team is still checked.
					if (unit.alive && unit.originalTeam.isPlayerTeam && IgDatabase.IsUnitAlly(unit.statId) && unit.parms.primary != null && unit.ap < unit.parms.primary.actualUseCost)
						return Fail;
				}
			}
			return 0;
		}
	}

	public class AP_SPENDER : IgChallengeUntilMissionComplete
	{
		/// <summary>
		/// Fails at the start of the AI turn if any living unit that started on the player team
		/// still has enough AP for its cheapest action. Example: moveCost 2, primary 4, secondaryA
		/// 3 gives minAp 2, so 2 AP left means Fail.
		/// </summary>
		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			if (evnt.team.isAITeam)
			{
				foreach (var unit in IgUnit.units)
				{
					if (unit.alive && unit.originalTeam.isPlayerTeam)
					{
						var minAp = unit.moveCost;
						if (unit.parms.primary != null)
							IgMath.UpdateMin(ref minAp, unit.parms.primary.actualUseCost);
						if (unit.parms.secondaryA != null)
							IgMath.UpdateMin(ref minAp, unit.parms.secondaryA.actualUseCost);
						if (unit.parms.secondaryB != null)
							IgMath.UpdateMin(ref minAp, unit.parms.secondaryB.actualUseCost);
						if (unit.ap >= minAp)
							return Fail;
					}
				}
			}
			return 0;
		}
	}

	public class WALKER : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Move evnt)
		{
			// Adds every step moved by the player team's units.
			return evnt.team.isPlayerTeam ? evnt.steps : 0;
		}
	}

	public class WITHOUT_RETURN_FIRE : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			return IsPlayerUnit(evnt.owner) && evnt.returnFire ? Fail : 0;
		}
	}

	public class WITHOUT_PRIMARY : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			// Fails as soon as a player unit uses the skill stored as its primary.
			return IsPlayerUnit(evnt.owner) && evnt.skill == evnt.owner.parms.primary ? Fail : 0;
		}
	}

	public class PANIC_MARATHON : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Move evnt)
		{
			if (IsEnemyUnit(evnt.unit))
			{
				// Only steps of enemies that carry a panic skill effect are counted.
				if (IgSingletonMonoBehaviour<IgCombat>.i.CheckSkillEffect(evnt.unit, x => x.skill.isPanic))
					return evnt.steps;
			}
			return 0;
		}
	}

	public class CONSTANT_HP : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			// Any nonzero hp change on a player unit fails, whatever its sign.
			return IsPlayerUnit(evnt.target) && evnt.hp != 0 ? Fail : 0;
		}
	}

	public class CONSTANT_ARMOR : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			return IsPlayerUnit(evnt.target) && evnt.armor != 0 ? Fail : 0;
		}
	}

	/// <summary>
	/// For each player unit, keeps the set of distinct enemies that have damaged it. Points is the
	/// largest such set, and each event returns its change.
	/// </summary>
	public class DAMAGE_COLLECTOR : IgChallengeCode
	{
		[SaveGameSerialize]
		struct Collector
		{
			public IgUnit unit;
			public IgUnit[] attackers;
		}
		
		[Serialize] Collector[] collectors = new Collector[0];

		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			if (IsPlayerUnit(evnt.target) && IsEnemyUnit(evnt.attacker))
			{
				var pointsBefore = Points();
				var collector = Array.FindIndex(collectors, x => x.unit == evnt.target);
				if (collector == -1)
				{
					// The new entry's index is the old length, because ArrayAppend adds it at the
					// end.
					collector = collectors.Length;
					IgUtils.ArrayAppend(ref collectors, new Collector { unit = evnt.target, attackers = new IgUnit[0] });
				}
				IgUtils.ArrayAppendUnique(ref collectors[collector].attackers, evnt.attacker);
				var pointsAfter = Points();
				return pointsAfter - pointsBefore;
			}
			return 0;
		}

		private int Points()
		{
			var points = 0;
			foreach (var collector in collectors)
				IgMath.UpdateMax(ref points, collector.attackers.Length);
			return points;
		}
	}

	/// <summary>
	/// Counts distinct attackers that have hit any player unit since the player's turn began; the
	/// attacker's team is not checked.
	/// </summary>
	public class ONE_TURN_DAMAGE_COLLECTOR : IgChallengeCode
	{
		[Serialize] IgUnit[] attackers = new IgUnit[0];
	
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			if (IsPlayerUnit(evnt.target) && Array.IndexOf(attackers, evnt.attacker) == -1)
			{
				IgUtils.ArrayAppend(ref attackers, evnt.attacker);
				return 1;
			}
			return 0;
		}

		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			if (evnt.team.isPlayerTeam)
			{
				attackers = new IgUnit[0];
				return Reset;
			}
			return 0;
		}
	}

	/// <summary>
	/// Same scheme as DEATH_SERIE, but it counts hits by each attacker on player units, and the
	/// score is the highest per-attacker hit count.
	/// </summary>
	public class MOLESTFUL : IgChallengeCode
	{
		[SaveGameSerialize]
		struct Attacker
		{
			public IgUnit unit;
			public int count;
		}
		
		[Serialize] Attacker[] attackers = new Attacker[0];

		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			if (IsPlayerUnit(evnt.target))
			{
				var max = 0;
				foreach (var attacker in attackers)
					IgMath.UpdateMax(ref max, attacker.count);
				var idx = Array.FindIndex(attackers, x => x.unit == evnt.attacker);
				if (idx == -1)
					idx = IgUtils.ArrayAppend(ref attackers, new Attacker { unit = evnt.attacker });
				++attackers[idx].count;
				if (attackers[idx].count > max)
					return attackers[idx].count - max;
			}
			return 0;
		}
	}

	/// <summary>
	/// A member is removed from the stored team on its first move, and the challenge fails once
	/// every member has moved. A mission with no allied team fails at once.
	/// </summary>
	public class STATUE : IgChallengeUntilMissionComplete
	{
		[Serialize] IgUnit[] team;

		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			team = GetPlayerTeam();
			if (team == null || team.Length == 0)
			{
				// An empty array, not null, so later Move events take the removal path and find
				// nothing.
				team = new IgUnit[0];
				return Fail;
			}
			return 0;
		}

		public int OnGameEvent(IgGameEvent.Move evnt)
		{
			if (team != null && IgUtils.ArrayRemove(ref team, evnt.unit))
				return team.Length == 0 ? Fail : 0;
			return 0;
		}
	}

    public class DAMAGE : IgChallengeCode
    {
        public int OnGameEvent(IgGameEvent.Damage evnt)
        {
			// Sums the hp damage player units deal to enemies.
			return IsPlayerUnit(evnt.attacker) && IsEnemyUnit(evnt.target) && evnt.hp > 0 ? evnt.hp : 0;
        }
    }

    /// <summary>
    /// Accumulates the hp damage dealt to each enemy. The score is the largest total on any single
    /// enemy, and each event returns the rise of that maximum. Example: totals {X:10}, Y takes 12,
    /// so the return is 2.
    /// </summary>
    public class PUNISHED : IgChallengeCode
    {
		[SaveGameSerialize]
		struct Target
		{
			public IgUnit unit;
			public int count;
		}

		[Serialize] Target[] targets = new Target[0];

        public int OnGameEvent(IgGameEvent.Damage evnt)
        {
			if (IsPlayerUnit(evnt.attacker) && IsEnemyUnit(evnt.target) && evnt.hp > 0)
			{
				var max = 0;
				foreach (var target in targets)
					IgMath.UpdateMax(ref max, target.count);
				var idx = Array.FindIndex(targets, x => x.unit == evnt.target);
				if (idx == -1)
					idx = IgUtils.ArrayAppend(ref targets, new Target { unit = evnt.target });
				targets[idx].count += evnt.hp;
				if (targets[idx].count > max)
					return targets[idx].count - max;
			}
			return 0;
        }
    }
	
	/// <summary>
	/// Fails at mission start unless exactly one allied unit is present. Subclasses add skill bans
	/// on top of this.
	/// </summary>
	public class LONE_HERO : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			return !IsLoneHero() ? Fail : 0;
		}
	}

	public class STUPID_LONE_HERO : LONE_HERO
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			// Bans SecondaryA; DUMB bans both secondaries, and IDIOT bans Primary.
			return IsPlayerUnit(evnt.owner) && evnt.skill.type == IgSkill.Type.SecondaryA ? Fail : 0;
		}
	}

	public class DUMB_LONE_HERO : LONE_HERO
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			if (IsPlayerUnit(evnt.owner))
			{
				if (evnt.skill.type == IgSkill.Type.SecondaryA || evnt.skill.type == IgSkill.Type.SecondaryB)
					return Fail;
			}
			return 0;
		}
	}

	public class IDIOT_LONE_HERO : LONE_HERO
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			return IsPlayerUnit(evnt.owner) && evnt.skill.type == IgSkill.Type.Primary ? Fail : 0;
		}
	}

	public class POSER_STEAM : IgChallengeUntilMissionComplete
	{
		[Serialize] IgUnit[] team;

		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			// Like STATUE, but it fails outright outside boss missions.
			if (!IsBossMission())
				return Fail;
			team = GetPlayerTeam();
			if (team == null || team.Length == 0)
			{
				team = new IgUnit[0];
				return Fail;
			}
			return 0;
		}

		public int OnGameEvent(IgGameEvent.Move evnt)
		{
			if (team != null && IgUtils.ArrayRemove(ref team, evnt.unit))
				return team.Length == 0 ? Fail : 0;
			return 0;
		}
	}

	public class POSER_MOBILE : IgChallengeUntilMissionComplete
	{
		[Serialize] IgUnit[] team;

		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			team = GetPlayerTeam();
			// Needs at least two members who have not moved yet. Example: with three members, the
			// first move leaves 2 (fine) and the second leaves 1, which is Fail.
			return team != null && team.Length >= 2 ? 0 : Fail;
		}

		public int OnGameEvent(IgGameEvent.Move evnt)
		{
			if (team != null && IgUtils.ArrayRemove(ref team, evnt.unit))
				return team.Length >= 2 ? 0 : Fail;
			return 0;
		}
	}

	public class HALFDEAD : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.MissionEnd evnt)
		{
			// A defeat always fails. A victory scores 1 only if every allied unit, dead ones
			// included, has health of 20 or less.
			if (evnt.victory)
			{
				var team = GetPlayerTeam();
				if (team == null || team.Length == 0)
					return Fail;
				foreach (var unit in team)
				{
					if (unit.health > 20)
						return Fail;
				}
				return 1;
			}
			return Fail;
		}
	}

	public class INVINCIBLES : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			// Any damage to a unit that started on the player team returns Reset, as does a player
			// unit's death below.
			return evnt.target.originalTeam.isPlayerTeam ? Reset : 0;
		}

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			if (IsEnemyUnit(evnt.victim))
				return 1;
			if (IsPlayerUnit(evnt.victim))
				return Reset;
			return 0;
		}
	}

	public class BOSS_SLAYER_STEAM : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			// Requires both a lone hero and a boss mission; each boss death then scores, whoever
			// killed it.
			return !IsLoneHero() || !IsBossMission() ? Fail : 0;
		}
		
		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			return evnt.victim.isBoss ? 1 : 0;
		}
	}

	public class BOSS_SLAYER_MOBILE : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			// Ammunition effects are skipped. Other skills are judged by their parent's type when
			// they have one, and only Other and Bonus types are allowed.
			if (evnt.skill.IsAmmunitionEffect())
				return 0;
			var type = (evnt.skill.parent ?? evnt.skill).type;
			return IsPlayerUnit(evnt.owner) && type != IgSkill.Type.Other && type != IgSkill.Type.Bonus ? Fail : 0;
		}
	}

	public class DUMB_BOSS_SLAYER_STEAM : BOSS_SLAYER_STEAM
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			if (IsPlayerUnit(evnt.owner))
			{
				// Checks the skill's own type, not its parent's.
				if (evnt.skill.type == IgSkill.Type.SecondaryA || evnt.skill.type == IgSkill.Type.SecondaryB)
					return Fail;
			}
			return 0;
		}
	}

	public class DUMB_BOSS_SLAYER_MOBILE : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			return !IsLoneHero() ? Fail : 0;
		}
		
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			if (evnt.skill.IsAmmunitionEffect())
				return 0;
			var type = (evnt.skill.parent ?? evnt.skill).type;
			return IsPlayerUnit(evnt.owner) && type != IgSkill.Type.Other && type != IgSkill.Type.Bonus ? Fail : 0;
		}
	}

	public class IDIOT_BOSS_SLAYER_STEAM : BOSS_SLAYER_STEAM
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			if (evnt.skill.IsAmmunitionEffect())
				return 0;
			var type = (evnt.skill.parent ?? evnt.skill).type;
			// Only SecondaryA, SecondaryB and Bonus skills are allowed, again judged by the
			// parent's type.
			return IsPlayerUnit(evnt.owner) && type != IgSkill.Type.SecondaryA && type != IgSkill.Type.SecondaryB && type != IgSkill.Type.Bonus ? Fail : 0;
		}
	}

	public class IDIOT_BOSS_SLAYER_MOBILE : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			return !IsLoneHero() ? Fail : 0;
		}
		
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			if (evnt.skill.IsAmmunitionEffect())
				return 0;
			var type = (evnt.skill.parent ?? evnt.skill).type;
			return IsPlayerUnit(evnt.owner) && type != IgSkill.Type.SecondaryA && type != IgSkill.Type.SecondaryB && type != IgSkill.Type.Bonus ? Fail : 0;
		}
	}

	public class MASS_TERROR : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.SkillEffect evnt)
		{
			// Counts panic effects newly added to enemies; the count returns Reset at every turn
			// start.
			return evnt.add && evnt.skill.isPanic && IsEnemyUnit(evnt.unit) ? 1 : 0;
		}

		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			return Reset;
		}
	}

	public class MORO_IS_MORON_MOBILE : IgChallengeUntilMissionComplete
	{
		[Serialize] int countMax;
		[Serialize] int count;
		
		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			// Counts player deaths while the AI team holds the turn. count restarts each player
			// turn, and countMax keeps the best round. Returning 1 only when count passes countMax
			// makes the total equal the most deaths in one AI round. Example: rounds of 2 and then
			// 3 deaths return 1, 1 and then 1.
			if (IsPlayerUnit(evnt.victim) && IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isAITeam)
			{
				++count;
				if (count > countMax)
				{
					++countMax;
					return 1;
				}
			}
			return 0;
		}

		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			if (evnt.team.isPlayerTeam)
				count = 0;
			return 0;
		}
	}

	public class MORO_IS_MORON_STEAM : IgChallengeCode
	{
		[Serialize] int countMax;
		[Serialize] int count;

		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			return !IsBossMission() ? Fail : 0;
		}

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			// Same high-water scheme, but only deaths caused by the skill with this id count, and
			// it applies only in boss missions.
			if (IsPlayerUnit(evnt.victim) && evnt.skill != null && evnt.skill.id == "w_kor_boss_rockets")
			{
				++count;
				if (count > countMax)
				{
					++countMax;
					return 1;
				}
			}
			return 0;
		}

		public int OnGameEvent(IgGameEvent.StartTurn evnt)
		{
			if (evnt.team.isPlayerTeam)
				count = 0;
			return 0;
		}
	}

	/// <summary>
	/// Records, for each player unit, the distinct living enemies it has stood within one row and
	/// one column of. The score is the largest such set.
	/// </summary>
	public class TEASE : IgChallengeCode
	{
		[SaveGameSerialize]
		struct Entry
		{
			public IgUnit unit;
			public IgUnit[] enemies;
		}

		[Serialize] Entry[] entries = new Entry[0];

		public int OnGameEvent(IgGameEvent.UnitInCell evnt)
		{
			// Only a real change of cell is counted.
			if (IsPlayerUnit(evnt.unit) && evnt.newCell != evnt.prevCell)
			{
				var pointsBefore = Points();
				foreach (var unit in IgUnit.units)
				{
					if (IsEnemyUnit(unit) && unit.alive)
					{
						var diff = unit.coord - evnt.newCell;
						// Covers the eight surrounding cells and the same cell.
						if (Math.Abs(diff.row) <= 1 && Math.Abs(diff.col) <= 1)
							Add(evnt.unit, unit);
					}
				}
				var pointsAfter = Points();
				return pointsAfter - pointsBefore;
			}
			return 0;
		}

		private void Add(IgUnit unit, IgUnit enemy)
		{
			var entry = Array.FindIndex(entries, x => x.unit == unit);
			if (entry == -1)
			{
				entry = entries.Length;
				IgUtils.ArrayAppend(ref entries, new Entry { unit = unit, enemies = new IgUnit[0] });
			}
			IgUtils.ArrayAppendUnique(ref entries[entry].enemies, enemy);
		}

		private int Points()
		{
			var points = 0;
			foreach (var entry in entries)
				IgMath.UpdateMax(ref points, entry.enemies.Length);
			return points;
		}
	}

	public class DISARMOR : IgChallengeCode
	{
		[Serialize] IgUnit[] subjects = new IgUnit[0];
		
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			// Counts a living enemy once when this hit removed armor and left it at zero.
			// ArrayAppendUnique must return something other than -1, which prevents repeat
			// counting.
			if (
				IsEnemyUnit(evnt.target) && evnt.target.alive &&
				evnt.armor > 0 && evnt.target.actualArmor == 0 &&
				IgUtils.ArrayAppendUnique(ref subjects, evnt.target) != -1
			) return 1;
			return 0;
		}

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			// The death of a counted enemy takes its point back, so the total matches the enemies
			// still alive without armor.
			return IsEnemyUnit(evnt.victim) && IgUtils.ArrayRemove(ref subjects, evnt.victim) ? -1 : 0;
		}
	}

	/// <summary>
	/// Tracks each allied unit's kills since its own last move. The score is the highest such
	/// count, and a move can lower it.
	/// </summary>
	public class SENTRY_GUN : IgChallengeCode
	{
		[Serialize] Kills[] team = new Kills[0];

		[SaveGameSerialize]
		struct Kills
		{
			public IgUnit unit;
			public int kills;
		}
		
		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			var units = GetPlayerTeam();
			if (units == null || units.Length == 0)
				return Fail;
			// The array is sized to the team and every entry is overwritten.
			Array.Resize(ref team, units.Length);
			for (int i = 0; i < team.Length; ++i)
			{
				team[i].unit = units[i];
				team[i].kills = 0;
			}
			return 0;
		}

		public int OnGameEvent(IgGameEvent.Move evnt)
		{
			var max = Max();
			var idx = Array.FindIndex(team, x => x.unit == evnt.unit);
			if (idx != -1)
				team[idx].kills = 0;
			// Returns the change of the maximum. Example: A has 3 kills and B has 1; A moves, the
			// maximum drops to 1, and the return is -2.
			return Max() - max;
		}

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			if (IsEnemyUnit(evnt.victim))
			{
				var max = Max();
				var idx = Array.FindIndex(team, x => x.unit == evnt.killer);
				if (idx != -1)
					++team[idx].kills;
				return Max() - max;
			}
			return 0;
		}

		private int Max()
		{
			var max = 0;
			foreach (var item in team)
				IgMath.UpdateMax(ref max, item.kills);
			return max;
		}
	}

	public class NO_FRILLS_BOSS_KILLING_STEAM : IgChallengeCode
	{
		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			return !IsBossMission() ? Fail : 0;
		}

		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			if (IsPlayerUnit(evnt.owner))
			{
				// Fails when a player skill hits any boss and is not of Primary type.
				if (evnt.targets.Any(x => x.isBoss) && evnt.skill.type != IgSkill.Type.Primary)
					return Fail;
			}
			return 0;
		}

		public int OnGameEvent(IgGameEvent.Death evnt)
		{
			return evnt.victim.isBoss ? 1 : 0;
		}
	}

	public class NO_FRILLS_BOSS_KILLING_MOBILE : IgChallengeUntilMissionComplete
	{
		public int OnGameEvent(IgGameEvent.SkillUse evnt)
		{
			if (!IsPlayerUnit(evnt.owner))
				return 0;
			if (evnt.skill.IsAmmunitionEffect())
				return 0;
			// Any player skill other than Primary or Bonus fails, judged by the parent's type;
			// ammunition effects are ignored.
			var type = (evnt.skill.parent ?? evnt.skill).type;
			if (type == IgSkill.Type.Primary || type == IgSkill.Type.Bonus)
				return 0;
			return Fail;
		}
	}

    public class KILL_WITH_GUNLAYER : IgChallengeCode
    {
        public int OnGameEvent(IgGameEvent.Death evnt)
        {
            return IsEnemyUnit(evnt.victim) && evnt.isGunlayerTarget ? 1 : 0;
        }

		/// <summary>
		/// Offered only when the player profile has the named character installed.
		/// </summary>
		public override bool isAvailable(int group)
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled("CHA_Sniper_2");
		}
	}

	public class KILL_WITH_ACCURACY : IgChallengeCode
	{
        public int OnGameEvent(IgGameEvent.Death evnt)
        {
            // The killer must currently carry the named skill effect.
            return IsEnemyUnit(evnt.victim) && evnt.killer != null && IgSingletonMonoBehaviour<IgCombat>.i.CheckSkillEffect(evnt.killer, "s_accuracy") ? 1 : 0;
        }

		public override bool isAvailable(int group)
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled("CHA_Sniper_2");
		}
	}

	public class ONLY_SNIPERS : IgChallengeUntilMissionComplete
	{
		/// <summary>
		/// Every allied unit at mission start must be of this class; the subclasses swap the class.
		/// </summary>
		protected virtual IgUnit.Class unitsClass { get { return IgUnit.Class.Sniper; } }
		
		public int OnGameEvent(IgGameEvent.MissionStart evnt)
		{
			var team = GetPlayerTeam();
			if (team == null || team.Length == 0)
				return Fail;
			foreach (var unit in team)
			{
				if (unit.parms.clas != unitsClass)
					return Fail;
			}
			return 0;
		}
	}

	public class ONLY_MACHINEGUNNERS : ONLY_SNIPERS
	{
		protected override IgUnit.Class unitsClass { get { return IgUnit.Class.Machinegun; } }
	}

	public class ONLY_SCOUTS : ONLY_SNIPERS
	{
		protected override IgUnit.Class unitsClass { get { return IgUnit.Class.Scout; } }
	}

	public class ALWAYS_RETURNFIRE : IgChallengeCode
	{
		[Serialize] bool wasReturnFire;
		
		public int OnGameEvent(IgGameEvent.Damage evnt)
		{
			// Remembers whether any player attack was return fire.
			if (IsPlayerUnit(evnt.attacker) && evnt.returnFire)
				wasReturnFire = true;
			return 0;
		}

		public int OnGameEvent(IgGameEvent.ReturnFire evnt)
		{
			// Fails whenever a player unit reports that it cannot return fire.
			return evnt.mode == IgGameEvent.ReturnFire.Mode.Cant && IsPlayerUnit(evnt.unit) ? Fail : 0;
		}

		public int OnGameEvent(IgGameEvent.MissionEnd evnt)
		{
			// At mission end, scores 1 only if at least one return-fire attack happened.
			return !wasReturnFire ? Fail : 1;
		}
	}

    public class ONE_TURN_SPECIAL_ATTACKS : IgChallengeCode
    {
	    protected virtual IgSkill.Type skillType { get { return IgSkill.Type.SecondaryA; } }

        /// <summary>
        /// Counts uses of skillType by player units; every turn start returns Reset, and the
        /// subclass counts SecondaryB instead.
        /// </summary>
        public int OnGameEvent(IgGameEvent.SkillUse evnt)
        {
            return IsPlayerUnit(evnt.owner) && evnt.skill.type == skillType ? 1 : 0;
        }

        public int OnGameEvent(IgGameEvent.StartTurn evnt)
        {
            return Reset;
        }
    }

    public class ONE_TURN_SPECIAL_SKILL : ONE_TURN_SPECIAL_ATTACKS
    {
	    protected override IgSkill.Type skillType { get { return IgSkill.Type.SecondaryB; } }
    }
}
