/*
 * Holds one team's identity and relations for save-game serialization: a player-controlled flag, a
 * name, a color, a uuid, and name lists of allied and neutral teams. The display name and color
 * are looked up by uuid, first in the current mission's teams and then in the profile's stored
 * teams. If no entry matches, the locally stored values are used. Control queries combine the flag
 * with the global AI switch.
 */
using UnityEngine;
using System;
using QuataNor.Multiplayer;

[Serializable, SaveGameSerialize]
public class IgTeam {
    [SerializeField, Serialize]
    bool playerControlled;

    [SerializeField, Serialize]
    string[] allyTeams;
    [SerializeField, Serialize]
    string[] neutralTeams;

    //
    // Interface
    //
    [SerializeField, Serialize]
    string nameValue = "Team";
    [Serialize]
        public Color color = Color.white;
    [Serialize]
        public string uuid = string.Empty;

    public static readonly string default_player_name = "Player";
    public static readonly string default_ai_name = "AI";

    public IgTeam() {
    }

    public IgTeam(bool _playerControlled) {
        playerControlled = _playerControlled;
        nameValue = playerControlled ? default_player_name : default_ai_name;
        color = playerControlled ? new Color32(0, 255, 0, 255) : new Color32(0, 165, 255, 255);
    }

    public string name {
        get {
            return nameValue;
        }
    }

    /// <summary>
    /// Returns the matched team data's name. It falls back to nameValue when uuid is empty or no
    /// entry matches; InterfaceColor resolves the same way.
    /// </summary>
    public string InterfaceName {
        get {
            var td = FindTeamDataByUUID();
            if (td != null) {
                return td.name;
            }
            return name;
        }
    }

    public Color InterfaceColor {
        get {
            var td = FindTeamDataByUUID();
            if (td != null) {
                return td.color;
            }
            return color;
        }
    }

    /// <summary>
    /// An empty uuid returns null at once. The mission list is used whenever a game instance with
    /// mission params exists, and the profile list only when that list is null. A non-null mission
    /// list with no match does not fall back to the profile.
    /// </summary>
    IgTeamData FindTeamDataByUUID() {
        if (uuid == string.Empty) {
            return null;
        }
        IgTeamData[] list = null;
        if (IgGame.isInstantiated && IgGame.i.missionParams != null) {
            list = IgGame.i.missionParams.teams;
        }
        if (list == null) {
            list = IgPlayerProfile.i.teamsStored;
        }
        if (list != null) {
            var index = Array.FindIndex<IgTeamData>(list, x => x.uuid == uuid);
            if (index != -1) {
                return list[index];
            }
        }
        return null;
    }

    //
    // Utils
    //
    public bool isPlayerTeam {
        get {
            return playerControlled; 
        }
    }

    public bool isAITeam {
        get { 
            return !playerControlled; 
        }
    }

    public bool isAiControlled {
        get { 
            return isAITeam && IgAi.i.enableAi; 
        }
    }

    /// <summary>
    /// With AI disabled outside tutorial mode, every team counts as player-controlled, AI teams
    /// included.
    /// </summary>
    public bool isPlayerControlled {
        get {
            return isPlayerTeam || (IgAi.i.enableAi == false && IgGame.isTutorialMode == false);
        }
    }

    public enum Relation { Ally, Enemy, Neutral };

    /// <summary>
    /// The same instance is always an Ally. Allies are checked before neutrals, so a name found in
    /// both lists yields Ally, and any unlisted team is an Enemy. Only this team's lists are
    /// consulted and matching is by name, so the result need not be symmetric.
    /// </summary>
    public Relation RelationTo(IgTeam other) {
        if (System.Object.ReferenceEquals(other, this)) {
            return Relation.Ally;
        }
        if (IgUtils.ArrayContainsIf(allyTeams, x => x == other.name)) {
            return Relation.Ally;
        }
        if (IgUtils.ArrayContainsIf(neutralTeams, x => x == other.name)) {
            return Relation.Neutral;
        }
        return Relation.Enemy;
    }

    public Relation RelationToWorld() {
        return playerControlled ? Relation.Ally : Relation.Enemy;
    }
}
