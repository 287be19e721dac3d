/*
 * Works out which cells and units a skill hits, and moves units along paths for the combat
 * singleton. The zone kind of the skill picks the shape. FindSplashDamageCells scans a square of
 * cells and keeps the ones IsCellInZone accepts, and FindDamageUnits and FindSplashDamageUnits
 * filter every playable unit through IsUnitInZone, which tests each cell a multi-cell unit covers.
 * FindZoneCells turns a placed object's cells into the graph nodes it blocks. FollowPath trims a
 * PathDetails to what the unit can walk, and the OnPath callbacks report the walk and check
 * contact with drop objects at each node. The fields at the end hold the active effects and placed
 * objects that the other parts of this class share.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class IgCombat
{
    /// <summary>
    /// Applies one round of a lasting effect. For each living target, the skill's owner attacks
    /// that target's own cell with the skill. The returned task queue is stepped three times with
    /// zero elapsed time, so the attack is processed at once rather than over frame time. Each call
    /// uses up one of the effect's uses.
    /// </summary>
    void UseSkillEffects(SkillEffect skillEffect)
    {
        IgSkill skill = skillEffect.skill;

        // Only effects that carry damage act here: any nonzero target damage (negative values
        // heal) or positive splash damage.
        if (skill.actualTargetDamage != 0 || skill.actualSplashDamage > 0)
        {
            foreach (var target in skillEffect.targets)
            {
                if (target.alive)
                {
                    IgUnit attacker = skillEffect.skill.owner;
                    var taskQueue = IgUnit.Attack(attacker, target, new IgCoord[] { target.coord }, skill, false, false, false, 0, false, false, true);
                    if (taskQueue != null)
                    {
                        taskQueue.Update(0);
                        taskQueue.Update(0);
                        taskQueue.Update(0);
                    }
                }
            }
        }
        // When the count reaches 0, UpdateSkillEffects stops calling this. Unlimited effects hold
        // -1 and are never decremented.
        if (skillEffect.useCount > 0)
            skillEffect.useCount--;
    }

    /// <summary>
    /// Returns the health change (negative harms) and the armor change for one hit. Health changes
    /// only when the skill hits its own owner, ignores armor, or meets a target with no armor left;
    /// otherwise damage stays 0 and the hit only strips armor. Example: damage 3 and pierce 2
    /// against armor 5 give damage 0 and armor -2. Against armor 0 they give damage -3 and armor 0.
    /// </summary>
    public void CalcDamage(IgSkill skill, IgUnit target, bool splash, out int damage, out int armor)
    {
        damage = 0;
        armor = 0;
        // Splash hits use the splash damage value; direct hits use the target damage value.
        int skillDamage = !splash ? skill.actualTargetDamage : skill.actualSplashDamage;
        // Continuous skills add no pierce through this path.
        int skillPierce = !skill.isContinuous ? skill.pierce : 0;
        // A skill used on itself adds back any positive health_change. For example, damage 4 with
        // health_change 6 gives +2.
        if (skill.useOnSelf && skill.owner == target)
            damage = -skillDamage + Mathf.Max(skill.health_change, 0);
        else
            if (skill.ignore_armor || target.actualArmor < 1)
            damage = -skillDamage;

        // Negative pierce means an armor gain and is not capped. Positive pierce removes at most
        // the armor the target still has.
        if (skillPierce < 0)
            armor = -skillPierce;
        else
            armor = -Mathf.Clamp(skillPierce, 0, target.actualArmor);
    }

    /// <summary>
    /// Returns visibility-graph node indices of the cells the skill's splash covers around target.
    /// Single and Custom_Single add no cells. Custom returns its own zone's nodes. Every other kind
    /// picks a centre and a radius, and the square scan below keeps only the cells IsCellInZone
    /// accepts.
    /// </summary>
    public int[] FindSplashDamageCells(IgSkill skill, IgCoord target)
    {
        int[] result = new int[0];
        IgCoord center = IgCoord.invalid;
        int radius = 0;
        switch (skill.zone)
        {
            case IgSkill.Zone.Single:
                return result;
            // A line starts from the owner and may reach its full range, so the whole square
            // within range is scanned; IsCellInZone then keeps only the cells near the ray toward
            // target.
            case IgSkill.Zone.Line:
                if (!target.isValid)
                    return result;
                center = skill.owner.coord;
                radius = skill.range;
                break;

            // Cross and Square reach one cell from the target. The full 3x3 block is scanned, and
            // IsCellInZone trims Cross down to the four side cells.
            case IgSkill.Zone.Cross:
            case IgSkill.Zone.Square:
                center = target;
                radius = 1;
                break;

            case IgSkill.Zone.Area:
                // Currently doesn't depend on target cell and attack skill's range.
                center = skill.owner.coord;
                // The radius follows the owner's primary attack range when it has one, which
                // matches the Area test in IsCellInZone.
                radius = skill.owner.parms.primary == null ? skill.range : skill.owner.parms.primary.range;
                break;

            case IgSkill.Zone.Custom:
                var zone = skill.GetCustomZone();
                if (zone == null)
                    return result;
                return zone.GraphNodes(IgSingletonMonoBehaviour<IgGame>.i.visibility);

            case IgSkill.Zone.Custom_Single:
                return result;
        }

        // Line and Area need an owner on the map. An invalid centre yields no cells.
        if (!center.isValid)
            return result;

        // Scans a (2r+1) by (2r+1) square; radius 2 gives 25 coordinates. Coordinates that are not
        // in the visibility graph are skipped.
        for (int row = center.row - radius; row <= center.row + radius; ++row)
            for (int col = center.col - radius; col <= center.col + radius; ++col)
            {
                IgCoord t = new IgCoord(row, col);
                int i = IgSingletonMonoBehaviour<IgGame>.i.visibility.FindNodeIndexAt(t);
                if (i < 0)
                    continue;

                if (!IsCellInZone(t, skill, target))
                    continue;

                IgUtils.ArrayAppend(ref result, i);
            }
        return result;
    }

    /// <summary>
    /// Maps a placed object's cells to node indices of the given graph. With one coordinate, the
    /// zone shape widens it: Single gives that node only, other shapes add its valid neighbours,
    /// and Square also adds the four diagonals. With several coordinates, each one found in the
    /// graph is taken as it is and the zone is not applied. ignoreCenter leaves the centre node
    /// out.
    /// </summary>
    public int[] FindZoneCells(IgCoord[] coords, IgSkill.Zone zone, IgGraph graph, bool ignoreCenter)
    {
        int[] result = new int[0];

        // Line zones block no nodes.
        if (zone == IgSkill.Zone.Line)
            return result;

        if (coords.Length == 1)
        {
            int center = graph.FindNodeIndexAt(coords[0]);
            // A centre outside the graph blocks nothing.
            if (center == -1)
                return result;
            if(!ignoreCenter)
                IgUtils.ArrayAppend(ref result, center);

            if (zone == IgSkill.Zone.Single)
                return result;

            IgGraph.Node node = graph[center];
            foreach (int id in node.validNeighbours)
                IgUtils.ArrayAppend(ref result, id);

            // Each diagonal is reached through one of its two side neighbours, so it is still
            // found when the other side node is missing. The else-if appends each diagonal at most
            // once.
            if (zone == IgSkill.Zone.Square)
            {
                // NE <-> E
                if (node.north != -1
                    && graph[node.north].east != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.north].east);
                else if (node.east != -1
                      && graph[node.east].north != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.east].north);

                // E <-> SE
                if (node.east != -1
                    && graph[node.east].south != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.east].south);
                else if (node.south != -1
                      && graph[node.south].east != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.south].east);

                // SE <-> S
                if (node.south != -1
                    && graph[node.south].west != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.south].west);
                else if (node.west != -1
                      && graph[node.west].south != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.west].south);

                // S <-> SW
                if (node.west != -1
                    && graph[node.west].north != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.west].north);
                else if (node.north != -1
                      && graph[node.north].west != -1)
                    IgUtils.ArrayAppend(ref result, graph[node.north].west);
            }
        }
        else
        {
            // Several coordinates already form the object's footprint. Each cell maps to its own
            // node, and cells outside the graph are dropped.
            foreach (var coord in coords)
            {
                var cell = graph.FindNodeIndexAt(coord);
                if (cell != -1)
                    IgUtils.ArrayAppend(ref result, cell);
            }
            return result;
        }
        return result;
    }

    /// <summary>
    /// Returns the playable units the skill can affect and whose cells fall in its zone, measured
    /// from ownerPos. The main target, if still in the list, is swapped to index 0 so callers can
    /// treat the first entry as the primary hit.
    /// </summary>
    IgUnit[] FindDamageUnits(IgSkill skill, IgUnit targetUnit, IgCoord targetCell, IgCoord ownerPos)
    {
        IgUnit[] result = IgUnit.FindPlayableUnits();

        System.Predicate<IgUnit> check = u => !skill.IsAffectUnit(u) || !IsUnitInZone(u, skill, targetCell, ownerPos);
        IgUtils.ArrayRemoveIf(ref result, check);

        // Move targetUnit to the beginning (must be done after deleting elements).
        if (targetUnit != null)
        {
            // The index is found only after filtering. A value of 0 needs no swap, and -1 means
            // the target was filtered out.
            int i = System.Array.IndexOf(result, targetUnit);
            if (i > 0)
                IgUtils.Swap(ref result[0], ref result[i]);
        }
        return result;
    }

    /// <summary>
    /// Uses the same filter as FindDamageUnits but leaves out the main target, and always measures
    /// from the owner's current cell. An ownerless skill passes an invalid position, which turns
    /// off the range checks in IsCellInZone.
    /// </summary>
    public IgUnit[] FindSplashDamageUnits(IgSkill skill, IgUnit targetUnit, IgCoord targetCell)
    {
        IgUnit[] result = IgUnit.FindPlayableUnits();
        System.Predicate<IgUnit> check = u => (u == targetUnit   // don't damage 2 times
                                          || !skill.IsAffectUnit(u)
                                          || !IsUnitInZone(u, skill, targetCell, skill.owner == null ? IgCoord.invalid : skill.owner.coord)
                                            );
        IgUtils.ArrayRemoveIf(ref result, check);
        return result;
    }

    /// <summary>
    /// Collects the units hit by the skill and, recursively, by each of its onAttack skills, merged
    /// without duplicates. Self-used follow-up skills are centred on their own owner; the others
    /// are centred on the main target's cell. Nested calls pass false, so the owner is removed only
    /// once, at the top level, when removeSkillOwner is set.
    /// </summary>
    public IgUnit[] FindDamageUnitsRecursively(IgSkill skill, IgUnit targetUnit, IgCoord targetCell, IgCoord ownerPos, bool removeSkillOwner)
    {
        IgUnit[] result = FindDamageUnits(skill, targetUnit, targetCell, ownerPos);
        if (skill.onAttack != null && skill.onAttack.Length > 0)
        {
            for (int i = 0; i < skill.onAttack.Length; i++)
            {
                if (skill.onAttack[i].useOnSelf)
                    IgUtils.ArrayAppendUnique(ref result, FindDamageUnitsRecursively(skill.onAttack[i], skill.onAttack[i].owner, skill.onAttack[i].owner.coord, ownerPos, false));
                else
                    IgUtils.ArrayAppendUnique(ref result, FindDamageUnitsRecursively(skill.onAttack[i], targetUnit, targetUnit.coord, ownerPos, false));
            }
        }

        if (removeSkillOwner)
            IgUtils.ArrayRemove(ref result, skill.owner);

        return result;
    }

    /// <summary>
    /// A unit without a zone occupies one cell. A unit with a zone counts as hit when any of its
    /// zone cells is inside the attack zone.
    /// </summary>
    public bool IsUnitInZone(IgUnit unit, IgSkill skill, IgCoord targetCell, IgCoord ownerPos)
    {
        if (unit.unitZone == null)
            return IsCellInZone(unit.coord, skill, targetCell, ownerPos);

        // Check intersecting of unit zone (prototype zone) and prototype of the attack zone.
        foreach (IgCoord c in unit.unitZone.cells)
        {
            if (IsCellInZone(c, skill, targetCell, ownerPos))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Measures from the owner's current cell, or from an invalid position for ownerless skills. A
    /// null skill is never in zone.
    /// </summary>
    public bool IsCellInZone(IgCoord cell, IgSkill skill, IgCoord targetCell)
    {
        return (skill != null && IsCellInZone(cell, skill, targetCell, skill.owner == null ? IgCoord.invalid : skill.owner.coord));
    }

    /// <summary>
    /// Decides for one cell according to the zone kind. An invalid ownerPos turns off the range
    /// tests for Single, Cross and Square, but makes Line, Area and owned Custom zones fail.
    /// </summary>
    public bool IsCellInZone(IgCoord cell, IgSkill skill, IgCoord targetCell, IgCoord ownerPos)
    {
        if (skill == null)
            return false;

        switch (skill.zone)
        {
            case IgSkill.Zone.Single:
                // Only the target cell itself counts, and only while the target is within the
                // skill's range of ownerPos.
                return cell.Equals(targetCell) && (!ownerPos.isValid || ownerPos.IsCoordInRange(targetCell, skill.range));

            case IgSkill.Zone.Line:
                if (!ownerPos.isValid)
                    return false;

                // A line never hits its owner's own cell.
                if (cell.Equals(ownerPos))
                    return false;

                if (ownerPos.IsCoordInRange(cell, skill.range))
                {
                    Vector2 source = ownerPos.AsVector2();
                    Vector2 target = targetCell.AsVector2();
                    Vector2 point = cell.AsVector2();
                    // A cell is on the line when its distance from the ray, which runs from the
                    // owner through the target, is below targetRadius, and the owner can see it.
                    var d = IgMath.DistanceToRay(source, target, point);
                    if (d < skill.targetRadius && CheckVisibility(ownerPos, cell))
                        return true;
                }

                return false;

            case IgSkill.Zone.Cross:
                {
                    var nld = IgSingletonMonoBehaviour<IgGame>.i.visibility.GetNodeLockDelegate();
                    // For this check only, the visibility graph's lock test is replaced inside the
                    // using block. With splashIgnoreSmoke, no node counts as locked, so smoke does
                    // not stop the splash; otherwise the current test is used.
                    using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, (int id) => skill.splashIgnoreSmoke ? false: nld(id)))
                    {
                        // Manhattan distance of at most 1 gives the target and its four side
                        // cells.
                        return targetCell.ManhattanDistance(cell) <= 1
                            && (!ownerPos.isValid || ownerPos.IsCoordInRange(targetCell, skill.range))
                            && CheckVisibility(targetCell, cell);
                    }
                }

            case IgSkill.Zone.Square:
                {
                    var nld = IgSingletonMonoBehaviour<IgGame>.i.visibility.GetNodeLockDelegate();
                    using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, (int id) => skill.splashIgnoreSmoke ? false : nld(id)))
                    {
                        // Both offsets within 1 gives the whole 3x3 block. For example, a
                        // difference of (1,-1) passes.
                        IgCoord diff = cell - targetCell;
                        return Mathf.Abs(diff.col) <= 1 && Mathf.Abs(diff.row) <= 1
                            && (!ownerPos.isValid || ownerPos.IsCoordInRange(targetCell, skill.range))
                            && CheckVisibility(targetCell, cell);
                    }
                }

            case IgSkill.Zone.Area:
                {
                    // The reach comes from the owner's primary attack, not from this skill. Owners
                    // without a primary attack hit nothing.
                    IgSkill attack = skill.owner.parms.primary;
                    if (attack == null)
                        return false;

                    if (!ownerPos.isValid)
                        return false;

                    var nld = IgSingletonMonoBehaviour<IgGame>.i.visibility.GetNodeLockDelegate();
                    using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, (int id) => skill.splashIgnoreSmoke ? false : nld(id)))
                    {
                        // Distance is measured from the owner, but line of sight is taken from
                        // targetCell.
                        return ownerPos.ManhattanDistance(cell) <= attack.range && CheckVisibility(targetCell, cell);
                    }
                }

            case IgSkill.Zone.Custom:
                {
                    var zone = skill.GetCustomZone();
                    if (zone == null)
                        return false;

                    // The custom zone is laid out around the owner's current cell, so the cell is
                    // shifted back by how far ownerPos lies from it. For example, owner at (2,2),
                    // ownerPos (3,2) and cell (5,2) test (4,2).
                    if (skill.owner != null)
                    {
                        if (!ownerPos.isValid)
                            return false;
                        else
                            return zone.Check(cell - (ownerPos - skill.owner.coord));
                    }
                    else
                        return zone.Check(cell);
                }
            case IgSkill.Zone.Custom_Single:
                {
                    // Only the target cell itself can qualify; the zone then decides.
                    if (cell != targetCell)
                        return false;
                    var zone = skill.GetCustomZone();
                    if (zone == null)
                        return false;

                    if (skill.owner != null)
                    {
                        if (!ownerPos.isValid)
                            return false;
                        else
                            return zone.Check(cell - (ownerPos - skill.owner.coord));
                    }
                    else
                        return zone.Check(cell);
                }
        }
        return false;
    }

    public static bool FollowPath(IgUnit unit, PathDetails pathDetails, bool dontSpendAP)
    {
        return FollowPath(unit, pathDetails, dontSpendAP, false);
    }

    public static bool FollowPath(IgUnit unit, PathDetails pathDetails, bool dontSpendAP, bool dontInterrupt)
    {
        return FollowPath(unit, pathDetails, dontSpendAP, dontInterrupt, false);
    }

    /// <summary>
    /// Walks the unit along pathDetails, cut at whichever comes first: the steps its AP pays for or
    /// the first drop object. Example: a 6-node path with 3 affordable steps and an object at step
    /// 4 walks the first 4 nodes. The call fails for empty details or details built for another
    /// unit.
    /// </summary>
    public static bool FollowPath(IgUnit unit, PathDetails pathDetails, bool dontSpendAP, bool dontInterrupt, bool skipDropObjects)
    {
        if (!pathDetails.IsValid())
            return false;

        if (pathDetails.unit != unit)
            return false;

        int[] path = pathDetails.path;
        int stepCount = Mathf.Min(pathDetails.stepsAvailable, pathDetails.stepsToDropObject);
        // path[0] is the start node, so stepCount steps need stepCount+1 nodes.
        if (stepCount < pathDetails.path.Length - 1)
        {
            path = new int[stepCount + 1];
            System.Array.Copy(pathDetails.path, path, stepCount + 1);
        }

        return unit.FollowPath(path,  dontSpendAP, dontInterrupt, skipDropObjects);
    }

    // Movement graph nodes of the shortest walk between two cells, both included; empty when there is none.
    public static List<int> BuildManualPath(IgCoord from, IgCoord to)
    {
        IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
        int[] path;
        if (!graph.FindPath(graph.FindNodeIndexAt(from), graph.FindNodeIndexAt(to), out path))
            return new List<int>();
        return new List<int>(path);
    }

    /// <summary>
    /// Called when a walk starts. It checks for objects under the starting cell unless
    /// skipDropObjects is set.
    /// </summary>
    public void OnPathStart(IgUnit unit, bool skipDropObjects)
    {
        IgSingletonMonoBehaviour<IgSceneUI>.instance.OnStartMoving(unit);
        if (!skipDropObjects)
            CheckDropObjectsContact(unit, unit.coord, true);
    }

    /// <summary>
    /// Only units in the game and hostages trigger objects. When an object reacts during an
    /// AI-controlled team's turn, a wait is started so the node animation can finish.
    /// </summary>
    private void CheckDropObjectsContact(IgUnit unit, IgCoord coord, bool startMoving)
    {
        if (unit.UnitInGame || unit.parms.clas == IgUnit.Class.Hostage)
        {
            // To finish node processing animation
            if (ProcessDropObjectsContact(unit, coord, startMoving) && turnTeam.isAiControlled)
                IgSingletonMonoBehaviour<IgGame>.i.StartWaitingCoroutine(2);
        }
    }

    /// <summary>
    /// Called for each node entered. It refreshes the outline camera and the UI. When OnNodeEnter
    /// returns true, the unit's remembered object is cleared, so ProcessDropObjectContact no longer
    /// skips that object for this unit.
    /// </summary>
    public void OnPathNodeEnter(int nodeIndex, IgUnit unit, bool skipDropObjects)
    {
        IgSingletonMonoBehaviour<IgCameraOutline>.i.ForseUpdate();
        IgCoord coord = IgSingletonMonoBehaviour<IgGame>.i.graph[nodeIndex].coord;
        IgSingletonMonoBehaviour<IgSceneUI>.instance.OnPathNodeEnter(coord, unit);
        if (unit.OnNodeEnter(coord))
            unit.checkedDropObject = null;

        if (!skipDropObjects)
            CheckDropObjectsContact(unit, coord, false);
    }

    /// <summary>
    /// Fires a Move event with the number of nodes passed and rebuilds the movement graph now that
    /// the unit stands elsewhere. It then clears the drawn path, ends the moving UI and checks
    /// objects at the final cell.
    /// </summary>
    public void OnPathGoalReach(IgUnit unit, int nodesPassed, bool special)
    {
        if (unit == null)
            return;

        var evt = new IgGameEvent.Move();
        evt.unit = unit;
        evt.team = unit.team;
        evt.steps = nodesPassed;
        evt.special = special;
        IgGameEventDispatcher.Fire(evt);

        IgSingletonMonoBehaviour<IgGame>.instance.UpdateMovementGraph();

        ClearPath();

        IgSingletonMonoBehaviour<IgSceneUI>.instance.OnEndMoving(unit);
        CheckDropObjectsContact(unit, unit.coord, false);
    }

    /// <summary>
    /// Every matching object is processed, not just the first; the result is true if any of them
    /// reacted.
    /// </summary>
    public bool ProcessDropObjectsContact(IgUnit unit, IgCoord unitCell, bool startMoving)
    {
        bool contact = false;
        foreach (var obj in CheckDropObjectContact(unit, unitCell))
            contact |= ProcessDropObjectContact(obj, unit);
        return contact;
    }

    /// <summary>
    /// Asks whoever draws the path to clear it; nothing happens without subscribers.
    /// </summary>
    public void ClearPath()
    {
        if (NeedClearPath!=null)
            NeedClearPath();
    }

    /// <summary>
    /// All active lasting effects, saved with the game. skillEffectsPerUnit indexes the same
    /// objects by target and is rebuilt in OnDeserialized, so both must change together.
    /// </summary>
    [Serialize]
    SkillEffect[] skillEffects;
    [DoNotSerialize]
    System.Collections.Generic.Dictionary<IgUnit, List<SkillEffect>> skillEffectsPerUnit;

    /// <summary>
    /// Objects placed on the map, saved with the game. fadingDropObjects holds the ones with a fade
    /// in progress and is stepped every frame by ProcessFadingDropObjects.
    /// </summary>
    [Serialize]
    DropObject[] dropObjects;
    [DoNotSerialize]
    DropObject[] fadingDropObjects;
}
