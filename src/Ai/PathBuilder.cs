/*
 * Plans AI unit movement over the combat graph and trims each plan through its stepsAvailable
 * count. Most public builders make two candidates and let SelectBestPath choose. The normal
 * candidate is searched with the graph's current lock rules, sometimes with the destination node
 * unlocked. The dumb candidate is searched with nothing locked, then cut before its first locked
 * node. Every method that swaps the graph's shared node-lock delegate puts the previous delegate
 * back afterward. CreatePath wraps IgCombat.BuildPath and, for units that can ignore drop objects,
 * may re-plan around drop objects, flagging a kept detour with priority 1.
 */
using System;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    public class PathBuilder : IPathBuilder, IInitializableService
    {
        public PathBuilder()
        {
        }

        public void Init(IServiceLocator locator)
        {
        }

        /// <summary>
        /// Both candidates aim at the exact destination node. A unit whose canIgnoreDropObjects
        /// flag is set always takes the normal path when both paths exist.
        /// </summary>
        public IgCombat.PathDetails BuildPath(
            IUnit unit,
            Vector3 destination)
        {
            var pathSimple = BuildPathSimple(unit, destination);
            var pathDumb = BuildDumbPath(unit, destination);

            return SelectBestPath(unit.IgUnit.canIgnoreDropObjects, pathSimple, pathDumb);
        }

        /// <summary>
        /// Returns the chosen path cut at the first node from index 1 onward that lies closer than
        /// distance to destination. If no node qualifies, the path comes back unchanged. Example:
        /// with distance 2, if node 3 is the first within 1.5 units, stepsAvailable becomes 3.
        /// </summary>
        public IgCombat.PathDetails BuildPathAt(
            IUnit unit,
            Vector3 destination,
            float distance
        )
        {
            // The destination node is unlocked for the normal search, so a locked destination cell
            // doesn't block the route.
            var pathSimple = BuildPathIgnoreDestLock(unit, destination);
            var pathDumb = BuildDumbPath(unit, destination);

            pathSimple = SelectBestPath(unit.IgUnit.canIgnoreDropObjects, pathSimple, pathDumb);
            if (pathSimple == null)
                return null;

            var grid = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            for (int i = 1; i <= pathSimple.stepsAvailable; ++i)
            {
                Vector3 nodePos = grid.GetNodePosition(pathSimple.path[i]);
                if (Vector3.Distance(nodePos, destination) < distance)
                {
                    pathSimple.stepsAvailable = i;
                    return pathSimple;
                }
            }

            return pathSimple;
        }

        /// <summary>
        /// Plans onto the target's own node and then, if the whole path is reachable, steps back
        /// one node so the unit stops short of the target. Example: a 4-node path with
        /// stepsAvailable 3 becomes 2.
        /// </summary>
        public IgCombat.PathDetails BuildPathToUnit(
            IUnit unit,
            IUnit target
        )
        {
            var path = BuildPathIgnoreDestLock(unit, target.Position);
            var pathDumb = BuildDumbPath(unit, target.Position);
            path = SelectBestPath(unit.IgUnit.canIgnoreDropObjects, path, pathDumb);
            if (path == null)
                return null;

            if (path.stepsAvailable == path.path.Length - 1)
                --path.stepsAvailable;

            // An adjacent target gives a 2-node path whose single step is removed, so it yields
            // null.
            if (path.stepsAvailable < 1)
                return null;

            return path;
        }

        /// <summary>
        /// Uses the same two candidates as BuildPathToUnit, then cuts the chosen one at a firing
        /// node.
        /// </summary>
        public IgCombat.PathDetails BuildPathToFirePosition(
            IUnit unit,
            IUnit target
        )
        {
            var pathSimple = BuildPathIgnoreDestLock(unit, target.Position);
            var pathDumb = BuildDumbPath(unit, target.Position);

            pathSimple = SelectBestPath(unit.IgUnit.canIgnoreDropObjects, pathSimple, pathDumb);
            return CropPathToFirePosition(pathSimple, unit, target);
        }

        /// <summary>
        /// Only the normal candidate is cropped, with no dumb fallback. A failed search therefore
        /// passes null through.
        /// </summary>
        public IgCombat.PathDetails BuildRealPathToFirePosition(
            IUnit unit,
            IUnit target
        )
        {
            var path = BuildPathIgnoreDestLock(unit, target.Position);
            return CropPathToFirePosition(path, unit, target);
        }

        /// <summary>
        /// Walks the reachable nodes from index 0 and stops at the first node in attack range. That
        /// node must have a clear line to the target, unless the target is in smoke and the unit
        /// doesn't ignore smoke. Returns null if the walk reaches the target's cell first, and the
        /// untouched path if no node qualifies.
        /// </summary>
        private IgCombat.PathDetails CropPathToFirePosition(IgCombat.PathDetails pathDetails, IUnit unit, IUnit target)
        {
            if (pathDetails == null)
                return null;

            bool isTargetInSmoke = target.IsInSmoke();
            var grid = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            var grid2 = IgSingletonMonoBehaviour<IgGrid>.instance;
            // Index 0 is included, so a unit already in a firing position gets stepsAvailable 0.
            for (int i = 0; i <= pathDetails.stepsAvailable; ++i)
            {
                Vector3 nodePos = grid.GetNodePosition(pathDetails.path[i]);
                IgCoord coord = grid2.RemapToCoord(nodePos);
                if (coord == target.Coord)
                    return null;

                bool inRange = false;
                var skill = unit.IgUnit.realAttackSkill;
                // For custom-zone skills, the zone is tested at the target coordinate shifted back
                // by the move from unit.Coord to coord. When no zone is found, inRange stays
                // false. Other skills use a plain range check against PrimaryAttackRange.
                if (skill != null && (skill.zone == IgSkill.Zone.Custom
                                      || skill.zone == IgSkill.Zone.Custom_Single))
                {
                    var zone = unit.IgUnit.GetSkillCustomZone(skill);
                    // The cast makes the test use Unity's overloaded null comparison, which also
                    // treats destroyed objects as null.
                    if ((UnityEngine.Object) zone != null)
                        inRange = zone.Check(target.Coord - (coord - unit.Coord));
                } else
                    inRange = coord.IsCoordInRange(target.Coord, unit.PrimaryAttackRange);

                if (!inRange)
                    continue;

                if ((isTargetInSmoke && !unit.IgnoreSmoke()) || AiUtils.CheckNoObstacles(coord, target.Coord))
                {
                    pathDetails.stepsAvailable = i;
                    return pathDetails;
                }
            }

            return pathDetails;
        }

        /// <summary>
        /// When one candidate is null, the other is returned. With both, the normal path wins if
        /// useNormal is set or its node count is at most DumbPathCriteria times the dumb path's.
        /// For example, with criteria 1.5 and a 10-node dumb path, a normal path of 15 nodes is
        /// kept but one of 16 loses. A chosen dumb path with zero reachable steps becomes null.
        /// </summary>
        private static IgCombat.PathDetails SelectBestPath(
            bool useNormal,
            IgCombat.PathDetails normalPath,
            IgCombat.PathDetails dumbPath)
        {
            if (normalPath == null)
                return dumbPath;

            if (dumbPath == null)
                return normalPath;

            if (useNormal || normalPath.path.Length <= dumbPath.path.Length*AiSettings.Instance.DumbPathCriteria)
                return normalPath;

            if (dumbPath.stepsAvailable == 0)
                return null;

            return dumbPath;
        }

        /// <summary>
        /// Turns the world position into a grid cell and runs CreatePath under whatever lock
        /// delegate is installed. Null means the search failed or gave no step to take.
        /// </summary>
        public IgCombat.PathDetails BuildPathSimple(IUnit unit, Vector3 destination)
        {
            int cellIndex = IgSingletonMonoBehaviour<IgGame>.instance.grid.FindCellIndexAt(destination);

            var newPath = new IgCombat.PathDetails();
            if (!CreatePath(unit.IgUnit, cellIndex, ref newPath))
                return null;

            if (newPath.path.Length < 2 || newPath.stepsAvailable < 1)
                return null;

            return newPath;
        }

        /// <summary>
        /// Wraps the current delegate so the destination node never counts as locked. The finally
        /// block restores it even if the search throws, because every other query reads the same
        /// graph delegate.
        /// </summary>
        private IgCombat.PathDetails BuildPathIgnoreDestLock(IUnit unit, Vector3 destination)
        {
            var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            var prevDelegate = graph.GetNodeLockDelegate();
            var targetNodeIndex = graph.FindNodeIndexAt(destination);

            graph.SetNodeLockDelegate(index => index != targetNodeIndex && prevDelegate(index));
            try
            {
                return BuildPathSimple(unit, destination);
            }
            finally
            {
                graph.SetNodeLockDelegate(prevDelegate);
            }
        }

        /// <summary>
        /// Example: if node 3 of the unlocked route is locked under the real delegate,
        /// stepsAvailable becomes 2. Node 0 is not tested.
        /// </summary>
        private IgCombat.PathDetails BuildDumbPath(IUnit unit, Vector3 destination)
        {
            IgCombat.PathDetails path = BuildPathIgnoreAllLocks(unit, destination);
            if (path == null)
                return null;

            var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            for (int i = 1; i <= path.stepsAvailable; ++i)
            {
                if (graph.IsNodeLocked(path.path[i]))
                {
                    path.stepsAvailable = i - 1;
                    return path;
                }
            }

            return path;
        }

        private IgCombat.PathDetails BuildPathIgnoreAllLocks(IUnit unit, Vector3 destination)
        {
            var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            var prevDelegate = graph.GetNodeLockDelegate();

            // A delegate that returns false for every index makes the search ignore all locks.
            graph.SetNodeLockDelegate(index => false);
            try
            {
                return BuildPathSimple(unit, destination);
            }
            finally
            {
                graph.SetNodeLockDelegate(prevDelegate);
            }
        }

        /// <summary>
        /// Every listed unit standing on a node locks it, and the first block stops the unit one
        /// step short of it.
        /// </summary>
        public IgCombat.PathDetails BuildPath(IUnit unit, Vector3 destination, IUnit[] ignoreUnits)
        {
            return BuildPath(unit, destination, ignoreUnits, u => true, u => 1);
        }

        /// <summary>
        /// Two positions match when each axis differs by less than 0.5. This is how a unit is
        /// matched to a graph node's position.
        /// </summary>
        private bool ComparePositions(Vector3 a, Vector3 b)
        {
            return Math.Abs(a.x - b.x) < 0.5 && Math.Abs(a.y - b.y) < 0.5 && Math.Abs(a.z - b.z) < 0.5;
        }

        public IgCombat.PathDetails BuildPath(
            IUnit unit,
            Vector3 destination,
            IUnit[] allUnits,
            IgnoreRule irule,
            StopRule srule)
        {
            int cellIndex = IgSingletonMonoBehaviour<IgGame>.instance.grid.FindCellIndexAt(destination);

            return BuildPathByCellIndex(unit, cellIndex, allUnits, irule, srule);
        }

        public IgCombat.PathDetails BuildPath(
            IUnit unit,
            int cellDestination,
            IUnit[] allUnits,
            IgnoreRule irule,
            StopRule srule)
        {
            // The cell id is resolved to an index before the shared search.
            int cellIndex = IgSingletonMonoBehaviour<IgGame>.instance.grid.FindCellIndexById(cellDestination);

            return BuildPathByCellIndex(unit, cellIndex, allUnits, irule, srule);
        }

        /// <summary>
        /// Searches with only the nodes holding an irule-accepted unit locked, then restores the
        /// previous delegate. The later scan from index 1 therefore tests nodes under the previous
        /// lock rules. At the first locked node, stepsAvailable drops to i - srule(u), clamped at
        /// 0, and firstBlock is set, but only if that is shorter. blockCount counts every locked
        /// node. Example: first lock at index 4 with srule 1 gives stepsAvailable 3.
        /// </summary>
        private IgCombat.PathDetails BuildPathByCellIndex(
            IUnit unit,
            int cellIndex,
            IUnit[] allUnits,
            IgnoreRule irule,
            StopRule srule)
        {
            var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            var grid = IgSingletonMonoBehaviour<IgGrid>.instance;
            var prevDelegate = graph.GetNodeLockDelegate();
            graph.SetNodeLockDelegate((index) =>
            {
                if (allUnits == null || allUnits.Length == 0)
                    return false;

                var u = GetUnitNearPosition(allUnits, graph[index].position);

                return u != null && irule(u);
            });

            var path = new IgCombat.PathDetails();
            CreatePath(unit.IgUnit, cellIndex, ref path);

            graph.SetNodeLockDelegate(prevDelegate);

            if (path == null || path.path.Length < 2 || path.stepsAvailable < 1)
                return null;

            bool blockFound = false;
            path.blockCount = 0;
            for (int i = 1; i < path.path.Length; ++i)
            {
                if (graph.IsNodeLocked(path.path[i]))
                {
                    if (!blockFound)
                    {
                        IUnit u = GetUnitNearPosition(allUnits, graph[path.path[i]].position);
                        // u is null when no listed unit sits within tolerance of the node, so a
                        // stop rule must accept null.
                        int so = i - srule(u);
                        if (so < path.stepsAvailable)
                        {
                            path.stepsAvailable = i - srule(u);
                            path.firstBlock = i;
                        }

                        if (path.stepsAvailable < 0)
                            path.stepsAvailable = 0;

                        blockFound = true;
                    }

                    ++path.blockCount;
                }
            }

            return path;
        }

        /// <summary>
        /// Returns the first unit within ComparePositions tolerance of pos, or null for a null or
        /// empty array.
        /// </summary>
        private IUnit GetUnitNearPosition(IUnit[] units, Vector3 pos)
        {
            if (units == null || units.Length == 0)
                return null;

            for (int i = 0; i < units.Length; ++i)
            {
                if (ComparePositions(units[i].Position, pos))
                    return units[i];
            }

            return null;
        }

        /// <summary>
        /// Units that can't ignore drop objects get IgCombat.BuildPath directly. Otherwise a
        /// regular path is built first. It is returned unchanged if it failed, has fewer than two
        /// nodes, or no drop object passes CheckDropObjectAffectByPath.
        /// </summary>
        public bool CreatePath(IgUnit unit, int cellIndex, ref IgCombat.PathDetails pathDetails)
        {
            if (!unit.canIgnoreDropObjects) //Just proceed as usual, if unit cannot ignore drop objects
            {
                return IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, cellIndex, pathDetails);
            }

            var regularPathDetails = new IgCombat.PathDetails();
            var regularPathResult = IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, cellIndex, regularPathDetails);
            if (!regularPathResult || regularPathDetails == null || regularPathDetails.path.Length < 2)
            {
                pathDetails = regularPathDetails;
                return regularPathResult;
            }

            var dros = IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjects();
            if (dros == null || dros.Length == 0)
            {
                return IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, cellIndex, pathDetails);
            }

            // Filtering runs on a copy, so the array returned by GetDropObjects isn't altered.
            dros = IgUtils.ArrayClone(dros);

            IgUtils.ArrayRemoveIf(
                ref dros,
                obj => !IgSingletonMonoBehaviour<IgCombat>.i.CheckDropObjectAffectByPath(unit, obj));

            if (dros == null || dros.Length == 0)
            {
                pathDetails = regularPathDetails;
                return regularPathResult;
            }

            var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            var prevPathDetails = regularPathDetails.Copy();
            var prevDelegate = graph.GetNodeLockDelegate();
            var result = false;
            var drosexcl = new int[] {};

            // Each pass finds the first path node covered by a drop object and adds that object to
            // drosexcl. It then re-searches with every cell of every excluded object locked. The
            // loop ends when the path touches no drop object, the search fails, or the new path
            // has under two nodes. prevPathDetails keeps the last usable path.
            while (!result)
            {
                int badDro = -1;
                for (int i = 0; i < prevPathDetails.path.Length; ++i)
                {
                    // badDro is an index into the filtered dros array, which the lock delegate
                    // below looks up.
                    badDro = Array.FindIndex(dros, obj => obj.OccupyCell(graph[prevPathDetails.path[i]].coord));
                    if (badDro != -1)
                        break;
                }

                if (badDro == -1)
                {
                    result = true;
                    break;
                }

                IgUtils.ArrayAppend(ref drosexcl, badDro);
                // The delegate chains onto the caller's delegate, not the last pass's. Each pass
                // therefore adds only the cells of excluded drop objects to the original rules.
                graph.SetNodeLockDelegate(index =>
                {
                    for (int k = 0; k < drosexcl.Length; ++k)
                    {
                        if (dros[drosexcl[k]].OccupyCell(graph[index].coord))
                            return true;
                    }

                    return prevDelegate(index);
                });

                var badPath = new IgCombat.PathDetails();
                result = !IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, cellIndex, badPath);
                if (!result && badPath.path.Length > 1)
                    prevPathDetails = badPath;
                else
                    result = true;
            }

            graph.SetNodeLockDelegate(prevDelegate);
            // With no usable detour, the regular path is returned with priority 0 and true.
            if (prevPathDetails == null || prevPathDetails.path.Length < 2 || prevPathDetails.stepsAvailable < 1)
            {
                pathDetails = regularPathDetails;
                pathDetails.priority = 0;
                return true;
            }

            var mp = AiSettings.Instance.DumbPathCriteria;
            // The detour is kept only if its node count is below DumbPathCriteria squared times
            // the regular length. With criteria 1.5 and a 10-node regular path, detours of up to
            // 22 nodes pass.
            if (mp*mp*regularPathDetails.path.Length > prevPathDetails.path.Length)
            {
                pathDetails = prevPathDetails;
                pathDetails.priority = 1; //It's dumb path
                return true;
            }

            pathDetails = regularPathDetails;
            pathDetails.priority = 0;
            return true;
        }
    }
}
