/*
 * Holds the settings a mission starts with: the mission entry, the difficulty, and either a
 * single-player roster in team or a list of multiplayer teams in teams. Which of the two rosters
 * is used depends on mission.IsMultiPlayer, so mission should be set before SetupTeam,
 * SetupDefaultTeam or IsTeamEmpty is called. SetupTeam fills the roster from the player profile,
 * SetupDefaultTeam supplies fallback rosters, and IsTeamEmpty tells a caller whether that fallback
 * is needed. Only the fields marked Serialize go into save games.
 */
using UnityEngine;
using QuataNor.Multiplayer;
using System.Linq;

[SaveGameSerialize]
public class IgMissionParameters
{
	/// <summary>
	/// While this is null, IsHotSeat and IsMultiPlayer read false, so every method here then takes
	/// the single-player path.
	/// </summary>
	[DoNotSerialize] public IgDatabase.Mission mission = null;
	
	[Serialize] public IgMissionDifficulty difficulty = IgMissionDifficultyLim.min;
	[Serialize] public IgUnitDesc[] team = null;

	[Serialize] public IgTeamData[] teams = null;

	[Serialize] public string specialVariant = null;

	[DoNotSerialize] public bool debugStart = false;
	[DoNotSerialize] public bool onRestart = false;

	[DoNotSerialize] public int seed = 0;

	public IgMissionParameters()
	{
	}

	/// <summary>
	/// Returns null when team is null or empty, or when MakeOnePlayerTeam gives null. Otherwise it
	/// returns a one-element array.
	/// </summary>
	public IgTeamData[] OnePlayerTeam(IgTeam _t)
	{
		if (team == null || team.Length == 0)
			return null;
		IgTeamData t = IgTeamData.MakeOnePlayerTeam(this, _t);
		if (t == null)
			return null;
		return new IgTeamData[] { t };
	}

	[DoNotSerialize]
	public bool IsHotSeat { get { return mission != null && mission.IsHotSeat; } }
	[DoNotSerialize]
	public bool IsMultiPlayer { get { return mission != null && mission.IsMultiPlayer; } }

	public void SetupTeam()
	{
		if (IsMultiPlayer)
		{
			// The stored teams are used only when at least two exist, and only the first two are
			// taken. Fewer than two falls back to the default teams.
			var storedTeams = IgSingletonClassic<IgPlayerProfile>.i.teamsStored;
			if (storedTeams == null || storedTeams.Length < 2) {
				SetupDefaultTeam();
			} else {
				teams = new IgTeamData[] { storedTeams[0], storedTeams[1] };
			}	
		}
		else
		{
			// Fixed-team missions use the mission's own roster instead of the one saved in the
			// profile.
			if (mission != null && mission.FixedTeamMode())
				team = IgSingletonClassic<IgPlayerProfile>.i.MakeTeamDesc(mission.team);
			else
				team = IgSingletonClassic<IgPlayerProfile>.i.MakeTeamDesc(IgSingletonClassic<IgPlayerProfile>.i.team);
		}
	}

	public void SetupDefaultTeam()
	{
		if (IsMultiPlayer)
		{
			// TUTOR is the pack used when there is no mission or the mission has no pack.
			IgDatabase.MissionPack.Ident pack = mission != null && mission.pack != null ? mission.pack.ident : IgDatabase.MissionPack.Ident.TUTOR;
			if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
			{
				var ts = IgSingletonMonoBehaviour<IgGame>.i.teamsList;
				if (ts != null) {
					// Adds one default team for each player team in the running game, named after
					// that team, through ArrayAppend onto whatever teams already holds.
					foreach (var t in ts) {
						if (!t.isPlayerTeam)
							continue;
						var ntd = IgTeamData.MakeDefaultTeam(pack);
						ntd.name = t.name;
						IgUtils.ArrayAppend(ref teams, ntd);
					}
				}
			}
			// With no running game or no player teams, two default teams named Player and AI are
			// created.
			if (teams == null || teams.Length == 0) {
				teams = new IgTeamData[] { IgTeamData.MakeDefaultTeam(pack), IgTeamData.MakeDefaultTeam(pack) };
				teams[0].name = "Player";
				teams[1].name = "AI";
			}
		}
		else
		{
			team = IgSingletonClassic<IgPlayerProfile>.i.MakeTeamDesc(new string[] { "CHA_Assault_1", "CHA_Sniper_1", "CHA_Grenade_1" });
		}
	}

	/// <summary>
	/// A member counts only if it has a non-empty statId. For example, a roster of [null, unit with
	/// statId ""] is empty, and in multiplayer every team must be empty in that sense.
	/// </summary>
	public bool IsTeamEmpty()
	{
		if (IsMultiPlayer)
		{
			return
				teams == null || teams.Length == 0 ||
				teams.All(x => x == null || x.team == null || x.team.Length == 0 || x.team.All(y => y == null || string.IsNullOrEmpty(y.statId)));
		}
		else
		{
			return team == null || team.Length == 0 || team.All(x => x == null || string.IsNullOrEmpty(x.statId));
		}
	}
}
